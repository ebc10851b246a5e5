using System.Collections.Generic;
using System.Linq;
using LCT.DataManager.EquipmentManager;
using LCT.DataManager.EquipmentManager.Mode;
using Nova.LCT.Message.Client;
using Xunit;

public class EquipmentTests
{
    private const uint MainAddress = 0x02000000u;
    private const uint ExtendAddress = 0x02010000u;
    /// <summary>
    /// Link bytes for port groups 0 to 3, where group 0 covers ports 0 to 3, group 1 ports 4 to 7,
    /// and so on.
    /// </summary>
    private static readonly int[] LinkOffsets = { 31, 159, 294, 295 };
    /// <summary>
    /// Valid bytes for the same groups, paired with LinkOffsets by index.
    /// </summary>
    private static readonly int[] ValidOffsets = { 30, 158, 288, 289 };

    /// <summary>
    /// A 512-byte main block: state byte, then per 4-port group a link byte and a valid byte.
    /// </summary>
    private static byte[] Block(byte state, byte[] links, byte[] valids)
    {
        var block = new byte[512];
        block[157] = state;
        // Passing fewer than four bytes leaves the later groups at zero, which means no link and
        // not valid.
        for (int i = 0; i < links.Length; i++) block[LinkOffsets[i]] = links[i];
        for (int i = 0; i < valids.Length; i++) block[ValidOffsets[i]] = valids[i];
        return block;
    }

    private static ServerProxyStandIn Server(ushort moduleID, params byte[][] mainBlocks)
    {
        var server = new ServerProxyStandIn();
        // EquipTypeCount counts null entries too, so such a card exists in the table but has no
        // memory, and its read returns null.
        server.EquipmentTable["COM1"] = new EquipmentInfo { ModuleID = moduleID, EquipTypeCount = mainBlocks.Length };
        for (int i = 0; i < mainBlocks.Length; i++)
        {
            if (mainBlocks[i] != null) server.SetSenderData("COM1", i, MainAddress, mainBlocks[i]);
        }
        return server;
    }

    private static List<EquipmentPortStatus> Snapshot(ILCTServerBaseProxy server)
    {
        Assert.True(new EquipmentAcquisition(server).DataAcquisition(out var list));
        return list;
    }

    /// <summary>
    /// Card 0 is a master, card 1 a backup; on both, port 0 is linked and valid, port 1 linked
    /// but not valid, port 2 neither.
    /// </summary>
    private static EquipmentApplication MasterAndBackup()
    {
        // Module 0x0004 gives four ports, link 0x03 sets ports 0 and 1, and valid 0x02 puts binary
        // 10 in port 0's two bits only.
        return new EquipmentApplication(Snapshot(Server(0x0004,
            Block(0x5A, new byte[] { 0x03 }, new byte[] { 0x02 }),
            Block(0xA5, new byte[] { 0x03 }, new byte[] { 0x02 }))));
    }

    [Fact]
    public void DataAcquisition_ReadsEveryCardOfTheDevice()
    {
        // On card 0, link 0x05 is ports 0 and 2 and valid 0x02 is port 0. On card 1, link 0x0F is
        // all four ports, and valid 0xA8 splits into 00, 10, 10, 10 from port 0 upward.
        var list = Snapshot(Server(0x0004,
            Block(0x5A, new byte[] { 0x05 }, new byte[] { 0x02 }),
            Block(0xA5, new byte[] { 0x0F }, new byte[] { 0xA8 })));

        Assert.Equal(2, list.Count);
        Assert.Equal(new[] { MasterOrSlave.Master, MasterOrSlave.Slave }, list.Select(c => c.StandbyState));
        Assert.All(list, c => Assert.Equal("COM1", c.SelectedPortName));
        Assert.Equal(new[] { 0, 1 }, list.Select(c => c.SenderIndex));
        Assert.Equal(new[] { true, false, true, false }, list[0].PortStatusList.Select(p => p.PortLink));
        Assert.Equal(new[] { true, false, false, false }, list[0].PortStatusList.Select(p => p.PortValid));
        Assert.Equal(new[] { true, true, true, true }, list[1].PortStatusList.Select(p => p.PortLink));
        Assert.Equal(new[] { false, true, true, true }, list[1].PortStatusList.Select(p => p.PortValid));
        Assert.Equal(new[] { 0, 1, 2, 3 }, list[1].PortStatusList.Select(p => p.PortIndex));
        Assert.All(list[1].PortStatusList, p => Assert.Equal(1, p.SenderIndex));
    }

    [Fact]
    public void GetValidPort_BackupNeedsLinkAndValid_OtherNeedsLink()
    {
        var application = MasterAndBackup();
        // Card 0 is a master, so a link alone makes port 1 usable, and port 2 has no link.
        Assert.True(application.GetValidPort("COM1", 0, 1));
        Assert.False(application.GetValidPort("COM1", 0, 2));
        // Card 1 is a backup, so port 1, which is linked but not valid, fails.
        Assert.True(application.GetValidPort("COM1", 1, 0));
        Assert.False(application.GetValidPort("COM1", 1, 1));
    }

    [Fact]
    public void GetSlavePortValid_NeedsLinkAndValidOnAnyCard()
    {
        var application = MasterAndBackup();
        // The card's role does not matter here: on both cards only port 0, linked and valid,
        // passes.
        Assert.True(application.GetSlavePortValid("COM1", 0, 0));
        Assert.False(application.GetSlavePortValid("COM1", 0, 1));
        Assert.True(application.GetSlavePortValid("COM1", 1, 0));
        Assert.False(application.GetSlavePortValid("COM1", 1, 2));
    }

    [Fact]
    public void GetSlavePortIsNotValid_OnlyBackupPortLinkedButNotValid()
    {
        var application = MasterAndBackup();
        // Only a backup's port that is linked but not valid counts, so the same port on master
        // card 0 gives false.
        Assert.True(application.GetSlavePortIsNotValid("COM1", 1, 1));
        Assert.False(application.GetSlavePortIsNotValid("COM1", 1, 0));
        Assert.False(application.GetSlavePortIsNotValid("COM1", 1, 2));
        Assert.False(application.GetSlavePortIsNotValid("COM1", 0, 1));
    }

    [Theory]
    [InlineData(0x5A, MasterOrSlave.Master)]
    [InlineData(0xA5, MasterOrSlave.Slave)]
    [InlineData(0x00, MasterOrSlave.Other)]
    public void BackupStateByte(byte state, MasterOrSlave expected)
    {
        // One four-port card whose port 0 is linked by 0x01 but has no valid bits.
        var card = Snapshot(Server(0x0004, Block(state, new byte[] { 0x01 }, new byte[0])))[0];
        Assert.Equal(expected, card.StandbyState);
        // An Other card is treated like a master: link alone makes the port usable.
        Assert.Equal(expected != MasterOrSlave.Slave, new EquipmentApplication(new List<EquipmentPortStatus> { card }).GetValidPort("COM1", 0, 0));
    }

    [Fact]
    public void LinkAndValidDecoding_OverFourGroups_CutAtPortCount()
    {
        // After masking each link byte to its low nibble, the links fall on ports 0, 5, 10 and 15.
        // The valid bytes aim at the same ports, and 0xC0 is the one miss.
        var block = Block(0x5A, new byte[] { 0xF1, 0x02, 0x04, 0x08 }, new byte[] { 0x02, 0x08, 0x23, 0xC0 });
        // Module 0x0010 gives 16 ports, so all four groups are read.
        var full = Snapshot(Server(0x0010, block))[0].PortStatusList;
        Assert.Equal(16, full.Count);
        // Only the low nibble counts; bit i is port i of the group.
        Assert.Equal(new[] { 0, 5, 10, 15 }, full.Where(p => p.PortLink).Select(p => p.PortIndex));
        // Two bits a port, and only binary 10 is valid (0x23 gives 11, 00, 10, 00; 0xC0 ends in 11).
        Assert.Equal(new[] { 0, 5, 10 }, full.Where(p => p.PortValid).Select(p => p.PortIndex));

        // Module 0x0006 keeps only six ports, so group 1 stops at port 5 and groups 2 and 3 are
        // dropped.
        var cut = Snapshot(Server(0x0006, block))[0].PortStatusList;
        Assert.Equal(new[] { true, false, false, false, false, true }, cut.Select(p => p.PortLink));
        Assert.Equal(new[] { true, false, false, false, false, true }, cut.Select(p => p.PortValid));
    }

    [Theory]
    [InlineData(0x1102)]
    [InlineData(0x7302)]
    public void CoaxialModules_EveryPortLinkedAndValid(ushort moduleID)
    {
        // The link and valid bytes are all zero, yet for these module IDs every port is reported
        // linked and valid, and the low byte 0x02 gives two ports.
        var ports = Snapshot(Server(moduleID, Block(0x5A, new byte[0], new byte[0])))[0].PortStatusList;
        Assert.Equal(2, ports.Count);
        Assert.All(ports, p => Assert.True(p.PortLink && p.PortValid));
    }

    [Fact]
    public void EmptyEquipmentTable_Fails()
    {
        // With no device in the table, acquisition returns false and sets the list to null.
        Assert.False(new EquipmentAcquisition(new ServerProxyStandIn()).DataAcquisition(out var list));
        Assert.Null(list);
    }

    [Fact]
    public void CardThatDoesNotAnswerOrAnswersShort_IsLeftOut()
    {
        var good = Block(0xA5, new byte[] { 0x01 }, new byte[0]);
        var list = Snapshot(Server(0x0004, null, new byte[100], good));
        Assert.Equal(2, Assert.Single(list).SenderIndex);
    }

    [Fact]
    public void Queries_OnEmptySnapshotOrUnknownCard_AreFalse()
    {
        var known = MasterAndBackup();
        // A null snapshot, an empty snapshot and a snapshot without COM9 must all answer false.
        foreach (var application in new[] { new EquipmentApplication(null), new EquipmentApplication(new List<EquipmentPortStatus>()), known })
        {
            Assert.False(application.GetValidPort("COM9", 1, 0));
            Assert.False(application.GetSlavePortValid("COM9", 1, 0));
            Assert.False(application.GetSlavePortIsNotValid("COM9", 1, 1));
        }
        // Card 2 and port 4 lie outside the two four-port cards.
        Assert.False(known.GetValidPort("COM1", 2, 0));
        Assert.False(known.GetSlavePortValid("COM1", 1, 4));
        Assert.False(known.GetSlavePortIsNotValid("COM1", 2, 1));
    }

    [Fact]
    public void CardOfMoreThan16Ports_ReadsFurtherPortsFromExtendedBlock()
    {
        var all = Block(0x5A, new byte[] { 0x0F, 0x0F, 0x0F, 0x0F }, new byte[] { 0xAA, 0xAA, 0xAA, 0xAA });
        // Module 0x0014 gives 20 ports, and on both cards the main blocks mark ports 0 to 15 as
        // linked (0x0F) and valid (0xAA).
        var server = Server(0x0014, all, all);
        // In the extended block the valid byte for ports 16 to 19 sits at offset 0 and the link
        // byte at 512, past the size of a main block.
        var extend = new byte[576];
        extend[0] = 0x22;   // ports 16, 18 valid
        extend[512] = 0x03; // ports 16, 17 linked
        server.SetSenderData("COM1", 0, ExtendAddress, extend);

        // Card 1 has no extended block and is left out.
        var ports = Assert.Single(Snapshot(server)).PortStatusList;
        Assert.Equal(20, ports.Count);
        Assert.All(ports.Take(16), p => Assert.True(p.PortLink && p.PortValid));
        Assert.Equal(new[] { true, true, false, false }, ports.Skip(16).Select(p => p.PortLink));
        Assert.Equal(new[] { true, false, true, false }, ports.Skip(16).Select(p => p.PortValid));
    }
}
