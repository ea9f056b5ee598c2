/*
 * Disposable interface with a settable web proxy and one parameterless void method.
 */
using System;
using System.Net;

namespace Peltedor.Services
{
    public interface IRequest : IDisposable
    {
        void SetAllowUnsafeHeaderParsing20();
        IWebProxy Proxy { get; set; }
    }
}
