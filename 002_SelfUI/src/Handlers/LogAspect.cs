/*
 * Logs each call of a method marked with this attribute through the method-decorator hooks. Init
 * stores the method and its arguments and logs an "Init" line. OnEntry and OnExit log "Enter" and
 * "Exit" with the same arguments, and OnException logs only the exception message. The nested
 * LogEntry builds each line, which is passed to LogHandler.Log without the remote flag.
 */
using MethodDecorator.Fody.Interfaces;
using System;
using System.Reflection;

namespace SelfUI.Handlers
{
    public class LogAspect : Attribute, IMethodDecorator
    {
        /// <summary>
        /// Set only in Init; GetQualifiedMethodName dereferences it, so Init has to run before any
        /// other hook.
        /// </summary>
        private MethodBase _method;
        private object[] _arguments;

        public void OnEntry()
        {
            LogEntry logEntry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Enter", _arguments);
            LogHandler.Log(logEntry.ToString());
        }

        public void OnExit()
        {
            LogEntry logExit = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Exit", _arguments);
            LogHandler.Log(logExit.ToString());
        }

        public void OnException(Exception ex)
        {
            LogEntry logException = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Exception", new object[] { ex.Message });
            LogHandler.Log(logException.ToString());
        }
        public void Init(object instance, MethodBase method, object[] args)
        {
            _method = method;
            _arguments = args;
            LogEntry logInit = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Init", args);
            LogHandler.Log(logInit.ToString());
        }

        private string GetQualifiedMethodName()
        {
            // Example: KillProcess in ServerHandler gives
            // "SelfUI.Handlers.ServerHandler.KillProcess"; a method with no declaring type gives
            // just its name.
            string typeName = _method.DeclaringType != null ? _method.DeclaringType.FullName + "." : string.Empty;
            return typeName + _method.Name;
        }
        class LogEntry
        {
            public DateTime Timestamp { get; set; }
            public string MethodName { get; set; }
            public string Type { get; set; }
            public object[] Parameters { get; set; }

            public LogEntry(DateTime timestamp, string methodName,string type, object[] parameters)
            {
                this.Timestamp = timestamp;
                this.MethodName = methodName;
                this.Type = type;
                this.Parameters = parameters;
            }

            public override string ToString()
            {
                // Each argument's ToString is joined with ", ", so {5, "a"} gives "5, a"; a null
                // or empty array gives "No parameters".
                string parametersStr = Parameters != null && Parameters.Length > 0
                    ? string.Join(", ", Parameters)
                    : "No parameters";
                return $"[{Timestamp:yyyy-MM-dd HH:mm:ss.fff}] {Type}: {MethodName} | Params: {parametersStr}";
            }

        }
    }
}
