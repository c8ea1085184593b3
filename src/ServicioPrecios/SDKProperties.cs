/*
 * Holds the log4net repository created in Startup, so Base can look up its logger.
 */
using log4net.Repository;

namespace WebServicesApiNetCor
{
    public class SDKProperties
    {
        public static ILoggerRepository LogRepository { get; set; }
    }
}
