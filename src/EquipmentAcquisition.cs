/*
 * Reads status from every sender card on every connected device and turns it into per-port link
 * and valid flags. DataAcquisition walks the proxy's equipment table and works out each device's
 * port count and cable type from its module ID. DataEncapsulation then reads a 512-byte status
 * block for each sender, plus a 576-byte extension block when the device has more than 16 ports.
 * GetPortStatusList decodes these blocks into PortStatus entries: 4-bit link groups, 2-bit valid
 * fields, and a master/slave byte. The proxy passed to the constructor is the only shared state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nova.LCT.Message.Client;
using Nova.LCT.GigabitSystem.HWConfigAccessor;
using LCT.DataManager.EquipmentManager.Mode;
using LCT.Utils.Models;
using Nova.LCT.GigabitSystem.Common;
using LCT.DataManager.TGDataManager;
using Nova.LCT.GigabitSystem.Log;

namespace LCT.DataManager.EquipmentManager
{
    public class EquipmentAcquisition
    {
        private ILCTServerBaseProxy _serverProxy { get; set; }

        /// <summary>
        /// Number of ports the 512-byte block can describe: four group bytes of four ports each.
        /// Ports beyond this come from the extension block.
        /// </summary>
        public readonly int PORTINDEX = 16;

        /// <summary>
        /// Byte offsets inside the 512-byte block. Each link byte holds four ports in its low
        /// nibble, and each valid byte holds four 2-bit fields. The first group covers ports 0-3,
        /// the second 4-7, and so on up to port 15.
        /// </summary>
        private readonly int _firstGroupLinkIndex = 31;
        private readonly int _secondGroupLinkIndex = 159;
        private readonly int _thirdGroupLinkIndex = 294;
        private readonly int _fourthGroupLinkIndex = 295;
        private readonly int _firstGroupValidIndex = 30;
        private readonly int _secondGroupValidIndex = 158;
        private readonly int _thirdGroupValidIndex = 288;
        private readonly int _fourthGroupValidIndex = 289;

        public EquipmentAcquisition(ILCTServerBaseProxy lctServerProxy)
        {
            _serverProxy = lctServerProxy;
        }

        /// <summary>
        /// 发卡数据获取
        /// </summary>
        /// <param name="equipmentPortStatusList"></param>
        /// <returns></returns>
        public bool DataAcquisition(out List<EquipmentPortStatus> equipmentPortStatusList)
        {
            // The out list stays null when the table is empty. If an exception is thrown mid-loop,
            // it keeps whatever entries were already added.
            equipmentPortStatusList = null;
            try
            {
                if (_serverProxy == null || _serverProxy.EquipmentTable == null || _serverProxy.EquipmentTable.Count == 0)
                {
                    SystemLogCtrl.Error("EquipmentAcquisition >> DataAcquisition : 设备列表为空！");
                    return false;
                }

                equipmentPortStatusList = new List<EquipmentPortStatus>();
                foreach (var equip in _serverProxy.EquipmentTable)
                {
                    var portCount = this.GetSenderPortCount(equip.Value.ModuleID);
                    var coaxialType = this.GetSenderCoaxialType(equip.Value.ModuleID);
                    // Devices with more than 16 ports also need the extension read, so the flag
                    // travels with the port count into DataEncapsulation.
                    var isGreaterThan16 = portCount > PORTINDEX;

                    this.DataEncapsulation(ref equipmentPortStatusList, equip.Key, equip.Value.EquipTypeCount, portCount, coaxialType, isGreaterThan16);
                }

                return true;
            }
            catch (Exception ex)
            {
                SystemLogCtrl.Error($"EquipmentAcquisition >> DataAcquisition : 异常！{ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 设备数据封装
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="equipTypeCount"></param>
        /// <param name="portCount"></param>
        /// <param name="coaxialType"></param>
        /// <param name="equipmentPortStatusList"></param>
        private void DataEncapsulation(ref List<EquipmentPortStatus> equipmentPortStatusList, string portName, int equipTypeCount, int portCount, CoaxialType coaxialType, bool isGreaterThan16)
        {
            // Senders are numbered 0 to EquipTypeCount-1 on port index 0 and scan board 0. A
            // sender whose read fails adds no entry, so list positions need not match sender
            // indexes.
            for (int i = 0; i < equipTypeCount; i++)
            {
                var position = new ScanBoardPositionNew()
                {
                    SelectedPortName = portName,
                    SenderIndex = i,
                    PortIndex = 0,
                    ScanBdIndex = 0
                };

                if (this.GetSenderData02000000_0x200(position, out var data))
                {
                    byte[] dataExtend = null;
                    // The extension read is only attempted for devices with more than 16 ports. If
                    // it fails, the whole sender is skipped, even though its base block was read.
                    if (isGreaterThan16 && !this.GetSenderData02010000_0x240(position, out dataExtend))
                    {
                        continue;
                    }

                    EquipmentPortStatus equipmentPortStatus = new EquipmentPortStatus();
                    equipmentPortStatus.SelectedPortName = position.SelectedPortName;
                    equipmentPortStatus.SenderIndex = position.SenderIndex;
                    equipmentPortStatus.StandbyState = this.GetMasterOrSlave(data);
                    // The loop index i becomes the SenderIndex stamped on every PortStatus of this
                    // sender.
                    equipmentPortStatus.PortStatusList = this.GetPortStatusList(data, isGreaterThan16, dataExtend, portCount, coaxialType, i);

                    equipmentPortStatusList.Add(equipmentPortStatus);
                }
            }
        }

        /// <summary>
        /// 获取【发卡状态地址】的前512字节
        /// </summary>
        /// <returns></returns>
        private bool GetSenderData02000000_0x200(ScanBoardPositionNew position, out byte[] data)
        {
            // Requests 512 bytes from address 0x02000000 of the sender at this position. Any reply
            // of a different length counts as failure.
            data = MarsDataSend.ReceiveCommandBySender(
                _serverProxy,
                position,
                0x02000000u,
                "GetSenderData",
                512
                );

            // The length check guarantees that the fixed offsets used later (up to byte 295) are
            // in range.
            if (data != null && data.Length == 512)
            {
                SystemLogCtrl.Error($"EquipmentAcquisition >> GetSenderData02000000_0x200 :{string.Join<byte>(" ", data)}");
                return true;
            }
            else
            {
                SystemLogCtrl.Error($"EquipmentAcquisition >> GetMasterOrHave : 获取设备0x02000000地址的前512字节失败！");
                return false;
            }
        }

        /// <summary>
        /// 获取【发卡状态地址】的前512~576字节
        /// </summary>
        /// <returns></returns>
        private bool GetSenderData02010000_0x240(ScanBoardPositionNew position, out byte[] data)
        {
            // Requests 576 bytes from address 0x02010000. GetPortStatusList reads valid bytes from
            // its start and link bytes from offset 512.
            data = MarsDataSend.ReceiveCommandBySender(
                _serverProxy,
                position,
                0x02010000u,
                "GetSenderExtendData",
                576
                );

            if (data != null && data.Length == 576)
            {
                SystemLogCtrl.Error($"EquipmentAcquisition >> GetSenderData02010000_0x240 :{string.Join<byte>(" ", data)}");
                return true;
            }
            else
            {
                SystemLogCtrl.Error($"EquipmentAcquisition >> GetMasterOrHave : 获取设备02010000地址的前576字节失败！");
                return false;
            }
        }

        /// <summary>
        /// 设备主备状态获取
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private MasterOrSlave GetMasterOrSlave(byte[] data)
        {
            MasterOrSlave result = MasterOrSlave.Other;
            // Byte 157 decides the standby state: 90 gives Master, 165 gives Slave, and any other
            // value gives Other.
            if (data[157] == 90)
            {
                result = MasterOrSlave.Master;
            }
            else if (data[157] == 165)
            {
                result = MasterOrSlave.Slave;
            }

            return result;
        }

        /// <summary>
        /// 获取端口接收状态和Valid状态
        /// </summary>
        /// <param name="data"></param>
        /// <param name="senderIndex"></param>
        /// <returns></returns>
        private List<PortStatus> GetPortStatusList(byte[] data,bool isGreaterThan16,byte[] dataExtend,int portCount, CoaxialType coaxialType, int senderIndex)
        {
            var linkStateList = new List<bool>();
            var validStateList = new List<bool>();

            // Both lists always hold 16 entries, four per group byte.
            var linkStateListMini = this.ParseSenderLinkState(data);
            var validStateListMini = this.ParseSenderValidState(data);

            // Coaxial devices report every base port as linked and valid without using the parsed
            // bits. Fibre devices take the first portCount parsed entries, which is at most 16.
            if (coaxialType == CoaxialType.CoaxialCable)
            {
                for (int i = 0; i < portCount; i++)
                {
                    linkStateList.Add(true);
                    validStateList.Add(true);
                }
            }
            else
            {
                linkStateList.AddRange(linkStateListMini.Take(portCount));
                validStateList.AddRange(validStateListMini.Take(portCount));
            }

            if (isGreaterThan16)
            {
                // Example with 20 ports: portCountSUB is 4 and groupCount is 2. Valid bytes come
                // from dataExtend[0..1] and link bytes from dataExtend[512..513]. That yields 8
                // states each, of which the first 4 are kept. The +1 adds a spare byte when the
                // count divides by 4, and Take trims it.
                var portCountSUB = portCount - PORTINDEX;
                var groupCount = portCountSUB / 4 + 1;
                var validDataExtend = new byte[groupCount];
                var linkDataExtend = new byte[groupCount];
                Array.Copy(dataExtend, validDataExtend, groupCount);
                Array.Copy(dataExtend, 512, linkDataExtend, 0, groupCount);

                var linkStateListMore = new List<bool>();
                var validStateListMore = new List<bool>();
                for (int i = 0; i < groupCount; i++)
                {
                    linkStateListMore.AddRange(this.ParseOneGroupLinkState(linkDataExtend[i]));
                    validStateListMore.AddRange(this.ParseOneGroupValidState(validDataExtend[i]));
                }

                // Extra ports are appended after the base 16, so list index equals port index.
                linkStateList.AddRange(linkStateListMore.Take(portCountSUB));
                validStateList.AddRange(validStateListMore.Take(portCountSUB));
            }

            var result = new List<PortStatus>();
            // Builds exactly portCount entries. Each one takes its link and valid flags from the
            // same list position.
            for (int i = 0; i < portCount; i++)
            {
                PortStatus portStatus = new PortStatus();
                portStatus.SenderIndex = senderIndex;
                portStatus.PortIndex = i;
                portStatus.PortLink = linkStateList[i];
                portStatus.PortValid = validStateList[i];
                result.Add(portStatus);
            }

            return result;
        }

        /// <summary>
        /// 解析设备发申卡报端口是否有接收状态
        /// </summary>
        /// <param name="redata"></param>
        /// <returns></returns>
        private List<bool> ParseSenderLinkState(byte[] redata)
        {
            var result = new List<bool>();

            // Combines the four link bytes in order, giving ports 0-15.
            var firstGroup = redata[_firstGroupLinkIndex];
            var secondGroup = redata[_secondGroupLinkIndex];
            var thirdGroup = redata[_thirdGroupLinkIndex];
            var fourthGroup = redata[_fourthGroupLinkIndex];

            result.AddRange(this.ParseOneGroupLinkState(firstGroup));
            result.AddRange(this.ParseOneGroupLinkState(secondGroup));
            result.AddRange(this.ParseOneGroupLinkState(thirdGroup));
            result.AddRange(this.ParseOneGroupLinkState(fourthGroup));

            return result;
        }

        /// <summary>
        /// 解析设备发申卡报端口是否有效
        /// </summary>
        /// <param name="redata"></param>
        /// <returns></returns>
        private List<bool> ParseSenderValidState(byte[] redata)
        {
            var result = new List<bool>();

            // Same order as the link parse, so entry k of both lists describes the same port.
            var firstGroup = redata[_firstGroupValidIndex];
            var secondGroup = redata[_secondGroupValidIndex];
            var thirdGroup = redata[_thirdGroupValidIndex];
            var fourthGroup = redata[_fourthGroupValidIndex];

            result.AddRange(this.ParseOneGroupValidState(firstGroup));
            result.AddRange(this.ParseOneGroupValidState(secondGroup));
            result.AddRange(this.ParseOneGroupValidState(thirdGroup));
            result.AddRange(this.ParseOneGroupValidState(fourthGroup));

            return result;
        }

        private List<bool> ParseOneGroupLinkState(byte onelink)
        {
            var result = new List<bool>();
            // Only the low nibble is used, and bit i gives port i. For example, 0x0B (1011) yields
            // true, true, false, true.
            var onelinkFinal = onelink & 0x0F;
            for (int i = 0; i < 4; i++)
            {
                if (((onelinkFinal >> i) & 0x1) == 1)
                {
                    result.Add(true);
                }
                else
                {
                    result.Add(false);
                }
            }
            return result;
        }

        private List<bool> ParseOneGroupValidState(byte oneValid)
        {
            var result = new List<bool>();
            for (int i = 0; i < 4; i++)
            {
                var shiftCount = i * 2;
                // Each port has a 2-bit field at bits 2i and 2i+1. Only the value 2 (binary 10)
                // counts as valid. For example, 0x82 gives true, false, false, true.
                if (((oneValid >> shiftCount) & 0x3) == 2)
                {
                    result.Add(true);
                }
                else
                {
                    result.Add(false);
                }
            }
            return result;
        }

        /// <summary>
        /// 获取发卡端口数量
        /// </summary>
        /// <param name="moduleID"></param>
        /// <returns></returns>
        private int GetSenderPortCount(ushort moduleID)
        {
            // Module 0x7302 is fixed at two ports. Every other module takes its count from
            // CustomTransform.GetPortNumber.
            if (moduleID == 0x7302)
            {
                return 2;
            }
            return CustomTransform.GetPortNumber(moduleID);
        }

        /// <summary>
        /// 获取发卡的接口类型
        /// </summary>
        /// <param name="moduleID"></param>
        /// <returns></returns>
        private CoaxialType GetSenderCoaxialType(ushort moduleID)
        {
            // Only modules 0x1102 and 0x7302 are treated as coaxial, which makes their base ports
            // always linked and valid.
            if (moduleID == 0x1102 || moduleID == 0x7302)
            {
                return CoaxialType.CoaxialCable;
            }
            return CoaxialType.OpticalFiber;
        }
    }
}
