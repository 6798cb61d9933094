// Stand-in for the maker's app manager bindings (AppMgrCppSharp): reads the CommServe's
// global parameters, and renders event messages, whose text the maker keeps hidden, as their
// number and the pushed arguments.
using System.Collections.Generic;
using System.Linq;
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

    public class EVEventCppSharp
    {
        private readonly List<string> arguments = new List<string>();

        public void push(string argument)
        {
            arguments.Add(argument);
        }

        /// <summary>
        /// Renders the message: its number and the arguments pushed so far, cut at maxLength.
        /// </summary>
        public int evPrintf(uint messageId, ref string text, uint maxLength, int localeId)
        {
            string rendered = messageId + string.Concat(arguments.Select(a => " [" + a + "]"));
            text = rendered.Length > maxLength ? rendered.Substring(0, (int)maxLength) : rendered;
            return 0;
        }
    }
}
