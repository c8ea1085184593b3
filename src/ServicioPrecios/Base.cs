/*
 * Provides a shared log4net logger bound to the repository that Startup places in SDKProperties,
 * and a method that writes one test message per level.
 */
using log4net;

namespace WebServicesApiNetCor
{
    public class Base
    {
        public static readonly ILog log = LogManager.GetLogger(SDKProperties.LogRepository.Name, typeof(Base));

        public static void LogTest()
        {
            log.Info("Info test");
            log.Warn("Warn test");
            log.Error("Error test");
        }
    }
}
