// Stand-in for MethodDecorator.Fody's interface (the package is not served). Only the interface:
// no weaver runs, so the [LogAspect] attributes are not woven into the methods they mark.
using System;
using System.Reflection;

namespace MethodDecorator.Fody.Interfaces
{
    public interface IMethodDecorator
    {
        void Init(object instance, MethodBase method, object[] args);
        void OnEntry();
        void OnExit();
        void OnException(Exception exception);
    }
}
