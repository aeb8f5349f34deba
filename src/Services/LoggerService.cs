/*
 * Creates, in its constructor, a logger factory with only the console provider and a logger for
 * category T, both kept in fields; the ILogger members answer that every level is enabled and that
 * no scope is begun.
 */
using System;
using Microsoft.Extensions.Logging;
namespace CyreRo.Services
{
    public class LoggerService<T> : ILoggerService, ILogger
    {
        ILoggerFactory loggerFactory;
        ILogger<T> _logger;

        public LoggerService()
        {
            // Each instance builds and owns a separate factory.
            loggerFactory = LoggerFactory.Create(builder =>
            {
                builder.AddConsole();
            });
            _logger = loggerFactory.CreateLogger<T>();
        }
        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return true;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
        }

        public void Log(LogLevel logLevel, string message)
        {
        }
    }
}
