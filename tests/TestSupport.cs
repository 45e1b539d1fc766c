using System;
using System.IO;
using Xunit;

// The runtime keeps its state in statics (Task.Anchor, Resource.state, M1_1, M1_5).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eclr.Tests
{
    /// <summary>
    /// Catches what the error log writes to standard error while it is open.
    /// </summary>
    sealed class ErrorCapture : IDisposable
    {
        readonly TextWriter saved = Console.Error;
        readonly StringWriter text = new StringWriter();

        public ErrorCapture()
        {
            Console.SetError(text);
        }

        public string Text
        {
            get { return text.ToString(); }
        }

        public void Dispose()
        {
            Console.SetError(saved);
        }
    }
}
