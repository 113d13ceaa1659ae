// Stand-in for the client of the remote EGI platform service: an in-process service instead of the remote one.
using Jalnovik.EGI.PlatformService.Contract;

namespace Velririx.EDS.Services.PlatformClient
{
    /// <summary>
    /// Client of the EGI platform service; hands out one in-process service.
    /// </summary>
    public class DBServiceClient
    {
        private static readonly DBServiceClient instance = new DBServiceClient();

        private readonly PlatformServiceStandIn service = new PlatformServiceStandIn();

        public static DBServiceClient Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The platform service (a <see cref="PlatformServiceStandIn"/>).
        /// </summary>
        public IPlatformService EGIPlatformService
        {
            get { return service; }
        }
    }
}
