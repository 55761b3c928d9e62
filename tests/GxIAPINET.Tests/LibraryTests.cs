/*
 * Exercises the library's global state through Factory: reading and changing the log type, the
 * not-initialised status that calls get between Uninit and Init, and how a refused call becomes a
 * CGalaxyException carrying a status and message.
 */
using System.Collections.Generic;
using GxIAPINET;
using Xunit;

namespace GxIAPINET.Tests
{
    /// <summary>
    /// Start and stop the library, the log type, errors.
    /// </summary>
    public class LibraryTests : TestBase
    {
        [Fact]
        public void InitLogTypeAndUninit()
        {
            // Starting at 0 makes the first check prove that GetLogType wrote a value.
            uint emLogType = 0;
            Factory.GetLogType(ref emLogType);
            Assert.NotEqual(0u, emLogType);

            uint emNew = (uint)(GX_LOG_TYPE_LIST.GX_LOG_TYPE_ERROR | GX_LOG_TYPE_LIST.GX_LOG_TYPE_TRACE);
            Factory.SetLogType(emNew);
            Factory.GetLogType(ref emLogType);
            Assert.Equal(emNew, emLogType);

            Factory.Uninit();
            Fails(GX_STATUS_LIST.GX_STATUS_NOT_INIT_API, () => Factory.GetLogType(ref emLogType));
            Fails(GX_STATUS_LIST.GX_STATUS_NOT_INIT_API, () => Factory.UpdateDeviceList(100));
            Factory.Init();
            Factory.GetLogType(ref emLogType);
            // The mask set before Uninit does not survive Uninit followed by Init.
            Assert.NotEqual(emNew, emLogType);
        }

        [Fact]
        public void DriverFailureCarriesItsCodeAndText()
        {
            CGalaxyException ex = Fails(GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, () => Factory.SetLogType(0x2));
            Assert.Contains("0x00000002", ex.Message);
        }
    }
}
