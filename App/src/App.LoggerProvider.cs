/*
 * Holds one static logger factory and turns it into typed ILogger2 instances through
 * LogFactoryAdapter. GetLogger returns the default value until the factory is set.
 */
namespace App
{
    public static class LoggerProvider
    {

        private static ILogger _loggerFactory;

        public static ILogger LoggerFactory { get { return _loggerFactory; } set { _loggerFactory = value; } }

        public static ILogger2 GetLogger<T>()
        {
            var loggerFactory = LoggerFactory;

            if (loggerFactory == null) { return default(ILogger2); }
            return LogFactoryAdapter.GetLogger<T>(loggerFactory);
        }
    }
}
