/*
 * Marks a method that only passes log lines on, so Trace names the method that called it instead.
 */
using System;

namespace Ralsavel.Diagnostics
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor, Inherited = false)]
    public sealed class TracingIgnoreStackFrameAttribute : Attribute
    {
    }
}
