/*
 * Answers port questions from a list of EquipmentPortStatus entries built by the acquisition code.
 * Each query finds the first entry with a matching port name and sender index, optionally filtered
 * to slaves, then combines the chosen port's link and valid flags. A missing entry or an
 * out-of-range port yields false.
 */
using System;
using System.Collections.Generic;
using LCT.DataManager.EquipmentManager.Mode;
using Nova.LCT.GigabitSystem.Log;

namespace LCT.DataManager.EquipmentManager
{
    public class EquipmentApplication
    {
        private List<EquipmentPortStatus> _portStatusList { get; set; }
        public EquipmentApplication(List<EquipmentPortStatus> portStatusList)
        {
            _portStatusList = portStatusList;
        }
        public bool GetValidPort(string portName, int senderIndex, int portIndex)
        {
            try
            {
                if (_portStatusList == null || _portStatusList.Count == 0)
                {
                    SystemLogCtrl.Error($"EquipmentApplication >> GetValidPort : 设备网口状态EquipmentPortStatus为空！");
                    return false;
                }
                // Find returns the first match, so a later duplicate for the same port name and
                // sender is ignored.
                var equipmentPortStatus = _portStatusList.Find(a => a.SelectedPortName == portName && a.SenderIndex == senderIndex);
                if (equipmentPortStatus != null && equipmentPortStatus.PortStatusList != null && equipmentPortStatus.PortStatusList.Count > portIndex)
                {
                    var portStatus = equipmentPortStatus.PortStatusList[portIndex];
                    // A slave port must be both linked and valid. A master or Other port only
                    // needs a link.
                    if (equipmentPortStatus.StandbyState == MasterOrSlave.Slave)
                    {
                        // A negative portIndex passes the Count check, but the indexer then
                        // throws. The catch below turns that into false.
                        return portStatus.PortLink && portStatus.PortValid;
                    }
                    else
                    {
                        return portStatus.PortLink;
                    }
                }
                else
                {
                    SystemLogCtrl.Error($"EquipmentApplication >> GetValidPort : 未找到[{portName}][{senderIndex}]设备的网口状态信息！");
                    return false;
                }
            }
            catch (Exception ex)
            {
                SystemLogCtrl.Error($"EquipmentApplication >> GetValidPort : 异常！{ex.Message}");
                return false;
            }
        }

        public bool GetSlavePortValid(string portName, int senderIndex, int portIndex)
        {
            if (_portStatusList == null || _portStatusList.Count == 0)
            {
                SystemLogCtrl.Error($"EquipmentApplication >> GetSlavePortValid : 设备网口状态EquipmentPortStatus为空！");
                return false;
            }
            var equipmentPortStatus = _portStatusList.Find(a => a.SelectedPortName == portName && a.SenderIndex == senderIndex);
            if (equipmentPortStatus != null && equipmentPortStatus.PortStatusList != null && equipmentPortStatus.PortStatusList.Count > portIndex)
            {
                var portStatus = equipmentPortStatus.PortStatusList[portIndex];
                // Applies the slave rule whatever the entry's actual standby state, and has no
                // try/catch, so an indexer exception reaches the caller.
                return portStatus.PortLink && portStatus.PortValid;
            }
            else
            {
                SystemLogCtrl.Error($"EquipmentApplication >> GetValidPort : 未找到[{portName}][{senderIndex}]设备的网口状态信息！");
                return false;
            }
        }

        public bool GetSlavePortIsNotValid(string portName, int senderIndex, int portIndex)
        {
            if (_portStatusList == null || _portStatusList.Count == 0)
            {
                SystemLogCtrl.Error($"EquipmentApplication >> GetSlavePortIsNotValid : 设备网口状态EquipmentPortStatus为空！");
                return false;
            }
            // Only slave entries match, so a master or Other entry with the same name and index
            // gives false.
            var equipmentPortStatus = _portStatusList.Find(a => a.SelectedPortName == portName && a.SenderIndex == senderIndex && a.StandbyState == MasterOrSlave.Slave);
            if (equipmentPortStatus != null && equipmentPortStatus.PortStatusList != null && equipmentPortStatus.PortStatusList.Count > portIndex)
            {
                var portStatus = equipmentPortStatus.PortStatusList[portIndex];
                // True when the port has a link but is not valid. A failed lookup returns false
                // without logging.
                return portStatus.PortLink && !portStatus.PortValid;
            }
            return false;
        }
    }
}
