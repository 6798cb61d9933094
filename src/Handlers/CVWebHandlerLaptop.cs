/*
 * Lists the CommServe's client devices from the client database, narrowed in stages. GetAllDevices
 * keeps the requested device types, owner and company, then applies the cache parameters fq, sort,
 * start and limit to one deferred query that runs only at the final ToList. GetDeviceProperties
 * reads one device for the session user and can add backup totals from the edge index.
 * GetActivatedLaptops keeps the laptops in the device list whose CommServe client record was
 * activated by the given user or group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppMsg;
using CommServeStub;
using CvEntitiesMsg;
using GALLANIX.WebServer.Handlers.Edge.Helpers;
using GALLANIX.WebServer.Services;
using Microsoft.Extensions.DependencyInjection;

namespace GALLANIX.WebServer.Handlers
{
    /// <summary>
    /// The devices (laptops, mobile devices and file system clients) of the CommServe's clients.
    /// </summary>
    public class CVWebHandlerLaptop : CVWebHandlerBase
    {
        #region Members

        /// <summary>
        /// GetAllDevices keeps each entry whose flag is set in the filter, so LAPTOPS |
        /// MOBILE_DEVICES selects "Laptop" and "Mobile"; values here must match
        /// LaptopClientInfo.clientType exactly.
        /// </summary>
        private static readonly Dictionary<ClientListType, string> DeviceClientTypes = new Dictionary<ClientListType, string>
        {
            { ClientListType.LAPTOPS, "Laptop" },
            { ClientListType.MOBILE_DEVICES, "Mobile" },
            { ClientListType.FILE_SYSTEM_CLIENTS, "FileSystem" }
        };

        /// <summary>
        /// The device fields that the cache filter parameters fq (field:value) and sort ([-]field) name.
        /// </summary>
        private static readonly Dictionary<string, Func<LaptopClientInfo, string>> DeviceFields = new Dictionary<string, Func<LaptopClientInfo, string>>(StringComparer.OrdinalIgnoreCase)
        {
            { "clientName", d => d.client.clientName },
            { "clientType", d => d.clientType },
            { "osName", d => d.osName },
            { "userName", d => d.owner.userName },
            { "companyName", d => d.company.providerName }
        };

        private ICVClientDbContext ClientDb
        {
            // Resolved from Services on every access, not cached in a field.
            get { return Services.GetRequiredService<ICVClientDbContext>(); }
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// The devices that the request's user may see (an admin: all; others: their own) of its
        /// device types, filtered by owner, company and the cache filter parameters (fq, sort,
        /// start, limit).
        /// </summary>
        public LapTopClientLstResp GetAllDevices(LapTopClientListReq req, int userId, Dictionary<string, object> filterParams)
        {
            LapTopClientListFilter filter = req.filter;
            // If none of the three flags is set, types is empty and every device is dropped.
            List<string> types = DeviceClientTypes.Where(t => filter.clientListType.HasFlag(t.Key)).Select(t => t.Value).ToList();
            // A userFilter id of 0 or less, or a provider id below 0, turns that condition off
            // rather than matching nothing.
            IEnumerable<LaptopClientInfo> devices = ClientDb.APPGetLaptopClientList(req, string.Empty).laptopClients
                .Where(d => types.Contains(d.clientType)
                    && (filter.userFilter == null || filter.userFilter.userId <= 0 || d.owner.userId == filter.userFilter.userId)
                    && (filter.provider == null || filter.provider.providerId < 0 || d.company.providerId == filter.provider.providerId));

            // Each fq adds another Where, so conditions combine with AND. The split is at the
            // first colon only, so "clientName:a:b" compares against "a:b". A condition with no
            // colon keeps no device, and an unknown field name throws as soon as the loop reaches
            // it.
            foreach (string condition in Values(filterParams, "fq"))
            {
                string[] parts = condition.Split(':', 2);
                Func<LaptopClientInfo, string> field = Field(parts[0]);
                devices = devices.Where(d => parts.Length == 2 && string.Equals(field(d), parts[1], StringComparison.OrdinalIgnoreCase));
            }
            // OrderBy is stable, so the last sort becomes the primary key and earlier ones break
            // ties. For example, sort = ["clientName", "-osName"] orders by osName descending,
            // then by clientName.
            foreach (string sort in Values(filterParams, "sort"))
            {
                Func<LaptopClientInfo, string> field = Field(sort.TrimStart('-'));
                devices = sort.StartsWith("-") ? devices.OrderByDescending(field) : devices.OrderBy(field);
            }
            // Only the first start value counts, and an absent start skips 0. A non-numeric value
            // throws FormatException.
            devices = devices.Skip(Values(filterParams, "start").Select(int.Parse).FirstOrDefault());
            // Limits apply one after another, so the smallest limit wins.
            foreach (int limit in Values(filterParams, "limit").Select(int.Parse))
            {
                devices = devices.Take(limit);
            }
            return new LapTopClientLstResp { laptopClients = devices.ToList() };
        }

        /// <summary>
        /// The device with its properties, content and schedules, or null when the caller cannot
        /// see it; refreshCloudBackupInfo adds the files and bytes of its backed-up file system.
        /// </summary>
        public LapTopClientLstResp GetDeviceProperties(int deviceId, bool refreshCloudBackupInfo)
        {
            // Looks up the device as the session user rather than a passed user id; an empty
            // result means the user cannot see it.
            LapTopClientLstResp resp = ClientDb.APPGetLaptopClientList(new LapTopClientListReq
            {
                scope = ClientScope.CSC_SELF_CLIENT,
                user = new UserEntity { userId = WebSessionInfo.UserId },
                client = new ClientEntity { clientId = deviceId },
                filter = new LapTopClientListFilter { getAllProperties = true, getContent = true, getSchedules = true, getFsLikeClients = true, getMailBoxClients = true, getSharePointClients = true }
            }, string.Empty);
            LaptopClientInfo device = resp.laptopClients.FirstOrDefault();
            if (device == null)
            {
                return null;
            }
            // Counts only latest non-folder documents. An empty index gives 0 files and 0 bytes,
            // and a SIZE field that is not a number makes long.Parse throw.
            if (refreshCloudBackupInfo)
            {
                CommServeSubclient store = CommServe.GetFileSystemSubclient(deviceId);
                List<DM2ContentIndexingMsg.GResultItem> files = new EdgeIndexHelper().Find(store.id,
                    EdgeIndexHelper.Filter(EdgeIndexFields.IS_FOLDER, "false"), EdgeIndexHelper.Filter(EdgeIndexFields.IS_LATEST, "true"));
                device.backupFileCount = files.Count;
                device.backupSize = files.Sum(f => long.Parse(EdgeIndexHelper.GetField(f, EdgeIndexFields.SIZE)));
            }
            return resp;
        }

        /// <summary>
        /// The laptops activated by the request's user or user group (by the caller when it names neither).
        /// </summary>
        public LapTopClientLstResp GetActivatedLaptops(int userId, int localeId, LaptopActivatedByUserOrUserGroupReq activatedLaptopReq)
        {
            // Both a user and a group may be given, and a client activated by either one matches.
            // When neither is given, the caller's own activations are used.
            int byUserId = activatedLaptopReq?.user?.userId ?? 0;
            int byUserGroupId = activatedLaptopReq?.userGroup?.userGroupId ?? 0;
            if (byUserId == 0 && byUserGroupId == 0)
            {
                byUserId = userId;
            }
            HashSet<int> activated = CommServe.GetClients(c => (byUserId > 0 && c.activatedByUserId == byUserId) || (byUserGroupId > 0 && c.activatedByUserGroupId == byUserGroupId))
                .Select(c => c.id).ToHashSet();
            // The default filter returns every type, so the Laptop check on the next line is what
            // keeps only laptops.
            LapTopClientLstResp resp = ClientDb.APPGetLaptopClientList(new LapTopClientListReq { user = new UserEntity { userId = userId }, filter = new LapTopClientListFilter() }, string.Empty);
            resp.laptopClients = resp.laptopClients.Where(d => activated.Contains(d.client.clientId) && d.clientType == DeviceClientTypes[ClientListType.LAPTOPS]).ToList();
            return resp;
        }

        #endregion

        #region Private Method(s)

        /// <summary>
        /// Lookup ignores case through DeviceFields' comparer.
        /// </summary>
        private static Func<LaptopClientInfo, string> Field(string name)
        {
            Func<LaptopClientInfo, string> field;
            if (!DeviceFields.TryGetValue(name, out field))
            {
                throw new ArgumentException($"Unknown device field [{name}].");
            }
            return field;
        }

        /// <summary>
        /// A string[] value yields each element, and a missing key or null filterParams yields
        /// nothing. Any other value is cast to string, which throws InvalidCastException for
        /// non-string values.
        /// </summary>
        private static IEnumerable<string> Values(Dictionary<string, object> filterParams, string name)
        {
            object value = null;
            filterParams?.TryGetValue(name, out value);
            return value is string[] values ? values : value == null ? new string[0] : new[] { (string)value };
        }

        #endregion
    }
}
