/*
 * Checks two bridge cases that need no server: disposing with no channel, and login input that
 * isn't an array.
 */
using System.Runtime.InteropServices;
using Xunit;

namespace AppServerBridge.Tests
{
    public class ComServerBridgeTests
    {
        [Fact]
        public void DisposeBeforeSetAppserverDoesNothing()
        {
            new ComServerBridge().Dispose();
        }

        [Fact]
        public void ProgramLoginWithNonArrayInputRaisesTheCastMessage()
        {
            IComServerBridge bridge = new ComServerBridge();
            // A string goes where an array is expected, and the message must come from the failed
            // cast.
            var ex = Assert.Throws<COMException>(() => bridge.ProgramLogin("ana", out _, out _));
            Assert.StartsWith("Unable to cast", ex.Message);
        }
    }
}
