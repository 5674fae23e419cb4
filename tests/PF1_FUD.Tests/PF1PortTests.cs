/*
 * Runs PF1Port against a Pf1Device on its own pseudo-terminal, without plugging it in, to check
 * reply parsing, retries, aborts and the checksum values that get replaced. Exchange forces the
 * port onto that terminal, sends one command, may abort at once, and pumps messages until the port
 * stops being busy.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>
/// PF1Port's exchange with the PF1 device stand-in, on the stand-in's own terminal.
/// </summary>
public class PF1PortTests : IDisposable
{
    readonly PF1Port port = new PF1Port();
    Pf1Device device;

    public void Dispose()
    {
        port.Dispose();
        device?.Dispose();
    }

    string Exchange(string cmd, string parms, bool abort = false)
    {
        port.Com_Write_Force(device.Pty);
        Assert.True(port.Port_Open_Test());
        port.Tx_Command(cmd, parms);
        if (abort)
            port.Abort();
        // Any end of the exchange, complete or aborted, takes the status off RX_BUSY.
        Assert.True(TestSupport.PumpUntil(() => port.Status() != PP_STATUS.RX_BUSY, 20000));
        return port.Rx_Data_Read();
    }

    /// <summary>
    /// Each line of the device's record that starts with "rx " is one packet it received.
    /// </summary>
    int PacketsReceived => device.Record.Split('\n').Count(line => line.StartsWith("rx "));

    [Fact]
    public void AReply_GivesOnlyItsParameterText()
    {
        device = new Pf1Device("PF1-0042", "V1.02.03");

        Assert.Equal("V1.02.03", Exchange("FW_VERSION_READ", null));
        Assert.Equal(PP_STATUS.COMPLETE_IN_PASS, port.Status());
        Assert.Equal(0, port.ErrorCounter_Get_and_Clear());
    }

    [Fact]
    public void ACommandWithAParameter_GoesOutWithIt()
    {
        device = new Pf1Device("PF1-0042", "V1.02.03");

        Assert.Equal("PF1-0099", Exchange("SN_WRITE", "PF1-0099"));
        Assert.Contains("rx b'$write srno PF1-0099 *", device.Record);
    }

    [Theory]
    [InlineData("1", "")]               // FW_VERSION_READ takes no parameter: an error reply
    [InlineData(null, "--bad-checksum")] // a reply whose checksum does not match
    public void AFailedReply_IsRetriedTwiceAndThenGivesNoData(string parms, string options)
    {
        device = new Pf1Device("PF1-0042", "V1.02.03", options);

        Assert.Null(Exchange("FW_VERSION_READ", parms));

        Assert.Equal(PP_STATUS.RX_ABORTED, port.Status());
        // Three packets: the first try and two retries.
        Assert.Equal(3, PacketsReceived);
    }

    [Fact]
    public void AnExchangeAbortedWhileItWaits_EndsAbortedEvenWhenTheReplyComes()
    {
        device = new Pf1Device("PF1-0042", "V1.02.03");

        Assert.Null(Exchange("FW_VERSION_READ", null, abort: true));

        Assert.Equal(PP_STATUS.RX_ABORTED, port.Status());
        // The abort comes right after the send, so no retry follows and the device's late reply
        // does not turn the status to complete.
        Assert.Equal(1, PacketsReceived);
    }

    [Theory]
    [InlineData(new byte[] { 0x24, 0x61 }, ChecksumType.PLAIN, 0x45)]
    [InlineData(new byte[] { 0x10, 0x30 }, ChecksumType.PLAIN, 0x55)]      // 0x20 is never a checksum
    [InlineData(new byte[] { 0x42, 0x42 }, ChecksumType.PLAIN, 0x55)]      // nor is 0x00
    [InlineData(new byte[] { 0x0A, 0x20 }, ChecksumType.PLAIN, 0x2A)]
    [InlineData(new byte[] { 0x0A, 0x20 }, ChecksumType.PARAMETERS, 0x55)] // with parameters, 0x2A is not either
    [InlineData(new byte[] { 0x0C, 0x20 }, ChecksumType.PARAMETERS, 0x55)] // nor 0x2C
    public void ChecksumCalculate_ReplacesTheValuesThatCannotBeAChecksum(byte[] data, ChecksumType type, int checksum)
    {
        // Every replaced value comes back as 0x55; for example 0x0A with 0x20 gives 0x2A, which
        // PLAIN keeps but PARAMETERS replaces.
        Assert.Equal(checksum, port.Checksum_Calculate(data, 0, data.Length, type));
    }
}
