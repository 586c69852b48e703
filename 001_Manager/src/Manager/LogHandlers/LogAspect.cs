/*
 * Logs the lifecycle of methods marked with this attribute through MethodDecorator.Fody's hooks.
 * Init stores the intercepted method and its arguments in fields, and OnEntry, OnExit and
 * OnException read them back. Each hook builds a LogEntry and passes its text to LogHandler.Log.
 */
using System;
using System.Reflection;
using MethodDecorator.Fody.Interfaces;

namespace Manager.LogHandlers
{
    public class LogAspect : Attribute, IMethodDecorator
    {
        private MethodBase _method;
        private object[] _arguments;

        public void OnEntry()
        {
            var entry = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Enter", _arguments);
            LogHandler.Log(entry.ToString());
        }

        public void OnExit()
        {
            var exit = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Exit", _arguments);
            LogHandler.Log(exit.ToString());
        }

        public void OnException(Exception ex)
        {
            // Only the exception message is logged here, in place of the method's arguments.
            var error = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Exception", new object[] { ex.Message });
            LogHandler.Log(error.ToString());
        }

        public void Init(object instance, MethodBase method, object[] args)
        {
            // Init has to run before the other hooks on the same instance, because
            // GetQualifiedMethodName dereferences _method.
            _method = method;
            _arguments = args;

            var init = new LogEntry(DateTime.Now, GetQualifiedMethodName(), "Init", args);
            LogHandler.Log(init.ToString());
        }

        private string GetQualifiedMethodName()
        {
            // A method with no declaring type logs its bare name. Otherwise type Manager.Foo and
            // method Bar give "Manager.Foo.Bar".
            var typeName = _method.DeclaringType != null ? _method.DeclaringType.FullName + "." : string.Empty;
            return typeName + _method.Name;
        }

        private class LogEntry
        {
            public DateTime Timestamp { get; set; }
            public string MethodName { get; set; }
            public string Type { get; set; }
            public object[] Parameters { get; set; }

            public LogEntry(DateTime timestamp, string methodName, string type, object[] parameters)
            {
                Timestamp = timestamp;
                MethodName = methodName;
                Type = type;
                Parameters = parameters;
            }

            public override string ToString()
            {
                // With Parameters {5, "abc"} this yields "5, abc". A null or empty array prints
                // "No parameters".
                var paramsStr = Parameters != null && Parameters.Length > 0
                    ? string.Join(", ", Parameters)
                    : "No parameters";

                return $"[{Timestamp:yyyy-MM-dd HH:mm:ss.fff}] {Type}: {MethodName} | Params: {paramsStr}";
            }
        }
    }
}
