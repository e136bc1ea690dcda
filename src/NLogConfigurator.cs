/*
 * Builds an NLog configuration that sends output from every logger to one file and to the console,
 * and installs it globally, replacing any earlier configuration. Both targets use the same
 * pipe-separated layout: date, upper-case level, message and exception text. The level string sets
 * the minimum level of the rules.
 */
using NLog;
using NLog.Config;
using NLog.Targets;

namespace GenDocCli
{
    public static class NLogConfigurator
    {
        public static void Configure(string logFile, string logLevel)
        {
            var config = new LoggingConfiguration();

            var fileTarget = new FileTarget("file")
            {
                FileName = logFile,
                Layout = "${longdate}|${level:uppercase=true}|${message}|${exception:format=tostring}"
            };
            var consoleTarget = new ConsoleTarget("console")
            {
                Layout = "${longdate}|${level:uppercase=true}|${message}|${exception:format=tostring}"
            };

            config.AddTarget(fileTarget);
            config.AddTarget(consoleTarget);
            LogLevel nlogLevel = LogLevel.Info;
            // "ALL", in any case, adds one rule per target for each minimum level from Trace
            // through Error, which is five rules per target, so Trace is the lowest level any rule
            // admits.
            if (logLevel.ToUpper() == "ALL")
            {
                for (int i = 0; i < 5; i++)
                {
                    if(i == 0)
                    {
                        nlogLevel = LogLevel.Trace;
                    }
                    if(i == 1)
                    {
                        nlogLevel = LogLevel.Debug;
                    }else if(i == 2)
                    {
                        nlogLevel = LogLevel.Info;
                    }
                    else if (i == 3)
                    {
                        nlogLevel = LogLevel.Warn;
                    }
                    else if (i == 4)
                    {
                        nlogLevel = LogLevel.Error;
                    }
                    config.LoggingRules.Add(new LoggingRule("*", nlogLevel, fileTarget));
                    config.LoggingRules.Add(new LoggingRule("*", nlogLevel, consoleTarget));
                }

                // Assigning LogManager.Configuration puts the rules into effect for all loggers,
                // including ones obtained before this call, such as Program's static Logger.
                LogManager.Configuration = config;
            }
            else { 
                // Only DEBUG, WARN and ERROR are recognized here; anything else, including TRACE,
                // INFO or FATAL, falls back to Info.
                switch (logLevel.ToUpper())
                {
                    case "DEBUG": nlogLevel = LogLevel.Debug; break;
                    case "WARN": nlogLevel = LogLevel.Warn; break;
                    case "ERROR": nlogLevel = LogLevel.Error; break;
                    default: nlogLevel = LogLevel.Info; break;
                }

                config.LoggingRules.Add(new LoggingRule("*", nlogLevel, fileTarget));
                config.LoggingRules.Add(new LoggingRule("*", nlogLevel, consoleTarget));

                LogManager.Configuration = config;
            }
        }
    }
}
