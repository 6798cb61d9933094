// Stand-in for the maker's app manager bindings (AppMgrCppSharp): reads the CommServe's
// global parameters.
using CommServeStub;

namespace AppMgrCppSharp
{
    public class CVGlobalParamCppSharp
    {
        /// <summary>
        /// Sets value to the named global parameter, or to empty when there is none.
        /// </summary>
        public int get(string name, ref string value)
        {
            string found;
            lock (CommServe.Instance)
            {
                CommServe.Instance.globalParameters.TryGetValue(name, out found);
            }
            value = found ?? string.Empty;
            return 0;
        }
    }
}
