using BackEnd;
using Bridge;
using RalveVik;
using Xunit;

namespace GenericGUI.Tests
{
    /// <summary>
    /// When the CT manager offers the bridge firmware upgrade (RalveVik.STFirmwareUpgrader), from the version that
    /// the back end reads from the bridge stand-ins.
    /// </summary>
    public class FirmwareUpgradeTests
    {
        [Theory]
        [InlineData(new byte[] { 1, 0, 7 }, true)]
        [InlineData(new byte[] { 1, 0, 8 }, false)]
        [InlineData(new byte[] { 0, 9, 9 }, true)]
        [InlineData(new byte[] { 1, 1, 0 }, false)]
        public void ACT210AOlderThanTheBundledFirmwareIsOfferedTheUpgrade(byte[] version, bool offered)
        {
            DeviceWrapper tool = new DeviceWrapper { TypeOfTool = "CT210" };
            tool.InitializeModel(new Ct210Bridge { Version = version });
            // As DeviceWrapper.InitializeModel(HidDevice) keeps it for the connected CT210A.
            STFirmwareUpgrader.Version_CurrentDev = tool.FirmwareVersion;
            Assert.Equal(offered, STFirmwareUpgrader.IsOutOfDate());

            // A version that is unknown, or a reply too short to hold one, keeps the upgrade on offer.
            STFirmwareUpgrader.Version_CurrentDev = new byte[8];
            Assert.True(STFirmwareUpgrader.IsOutOfDate());
            STFirmwareUpgrader.Version_CurrentDev = null;
            Assert.True(STFirmwareUpgrader.IsOutOfDate());
        }

        [Theory]
        [InlineData("v1.0.3", true)]
        [InlineData("v1.0.4", false)]
        [InlineData("v2.3.1-3-g1a2b3c4", false)]
        [InlineData("1.1", false)]
        [InlineData("0.10", true)]
        [InlineData("nightly", true)]
        [InlineData("", true)]
        public void ADS200WhoseBuildTagIsOlderThanExpectedIsOfferedTheUpgrade(string tag, bool offered)
        {
            DS200 ds200 = new DS200(new Ds200Bridge { GitTag = tag });
            Assert.Equal(offered, STFirmwareUpgrader.IsOutOfDate_DS200(ds200.buildInfo.Gittag));
        }
    }
}
