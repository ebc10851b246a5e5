using System;
using LCT.DataManager.EquipmentManager;
using Nova.LCT.Message.Client;

// One device of two 8-port cards on the stand-in server: a master and a backup.
var server = new ServerProxyStandIn();
server.EquipmentTable["COM3"] = new EquipmentInfo { ModuleID = 0x0008, EquipTypeCount = 2 };

var master = new byte[512];
// Offset 157 is the backup-state byte, where 0x5A marks a master and 0xA5 a backup.
master[157] = 0x5A;
master[31] = 0x0B;  // ports 0, 1, 3 linked
master[30] = 0x8A;  // ports 0, 1, 3 valid
master[159] = 0x01; // port 4 linked
server.SetSenderData("COM3", 0, 0x02000000u, master);

var backup = new byte[512];
backup[157] = 0xA5;
backup[31] = 0x07;  // ports 0, 1, 2 linked
backup[30] = 0x22;  // ports 0, 2 valid
server.SetSenderData("COM3", 1, 0x02000000u, backup);

// Exit code 1 reports a failed acquisition.
if (!new EquipmentAcquisition(server).DataAcquisition(out var snapshot))
{
    Console.WriteLine("DataAcquisition failed");
    return 1;
}
foreach (var card in snapshot)
{
    Console.WriteLine($"{card.SelectedPortName} card {card.SenderIndex}: {card.StandbyState}");
    foreach (var port in card.PortStatusList)
    {
        Console.WriteLine($"  port {port.PortIndex}: link={port.PortLink} valid={port.PortValid}");
    }
}

var application = new EquipmentApplication(snapshot);
for (int sender = 0; sender < 2; sender++)
{
    // Port 4 is the first port of the second four-port group, so only master byte 159 sets its
    // link.
    for (int port = 0; port < 5; port++)
    {
        Console.WriteLine($"COM3 card {sender} port {port}: GetValidPort={application.GetValidPort("COM3", sender, port)} " +
            $"GetSlavePortValid={application.GetSlavePortValid("COM3", sender, port)} " +
            $"GetSlavePortIsNotValid={application.GetSlavePortIsNotValid("COM3", sender, port)}");
    }
}
return 0;
