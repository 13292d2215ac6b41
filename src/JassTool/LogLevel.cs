/*
 * Gives the ToolBase log level codes shorter aliases under one class.
 */
namespace JassTool
{
    public static class LogLevel
    {
        public const int Info = ToolBase.LOG_INFO;
        public const int Warn = ToolBase.LOG_WARNING;
        public const int Error = ToolBase.LOG_ERROR;
    }
}
