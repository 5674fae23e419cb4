/*
 * The shared enums, status codes and small record classes that the driver, the PF1 port, the
 * status log, the utilities and the updater's window pass between each other. SD_STATUS and
 * PP_STATUS are integer constants rather than enums because SerialDriver and PF1Port keep their
 * status in plain ints: PF1Port's worker hands the driver's final status straight to Rx_Process,
 * so the PF1Port values are the driver's numbers under the names PF1Port reads them by.
 */
using System;
using System.Collections.Generic;

public enum STATUS
{
    NONE,
    STATUS_UNINITIALIZED,
    STATUS_IDLE,
    STATUS_BUSY,
    STATUS_FAULT
}

/// <summary>
/// SerialDriver.Status() values. RX_BUSY is NOT_READY under the name PF1Port waits on.
/// </summary>
public static class SD_STATUS
{
    public const int IDLE = 0;
    public const int NOT_READY = 1;
    public const int READY_TO_USE = 2;
    public const int ERROR = 3;
    public const int RX_BUSY = NOT_READY;
}

/// <summary>
/// PF1Port.Status() values: the driver's IDLE, NOT_READY and READY_TO_USE, plus RX_ABORTED for an
/// exchange that PF1Port gave up on.
/// </summary>
public static class PP_STATUS
{
    public const int RX_IDLE = SD_STATUS.IDLE;
    public const int RX_BUSY = SD_STATUS.NOT_READY;
    public const int COMPLETE_IN_PASS = SD_STATUS.READY_TO_USE;
    public const int RX_ABORTED = 4;
}

public enum SD_TX_MODE
{
    READY_TO_USE,
    WAIT_TX_TRIGGER,
    START_DELAY_ACTIVE,
    PACE_OUT_ALL_CHARS,
    CHAR_DELAY_ACTIVE
}

public enum SD_CALLBACK_CMD
{
    CONFIG_OR_STATUS_CHANGED,
    L1_DATA_READY
}

public enum SD_LOCK
{
    ON,
    OFF,
    SKIP
}

public enum SD_GUI_ONLY
{
    NO,
    YES
}

public enum SD_RX_TERM_MASK
{
    NO,
    YES
}

[Flags]
public enum SD_CFG_LOCKS
{
    BAUDRATE = 0x01,
    BIT_PROTOCOL = 0x02,
    SLAVE_ADDR = 0x04,
    TIMEOUT = 0x08,
    RETRIES = 0x10
}

public enum SD_CFG_CALLBACK_CMD
{
    CONFIG_OR_STATUS_CHANGED
}

/// <summary>
/// PLAIN checksums never take 0x00 or 0x20; PARAMETERS checksums, used on packets that carry
/// parameters, never take 0x2A or 0x2C either.
/// </summary>
public enum ChecksumType
{
    PLAIN,
    PARAMETERS
}

public enum MAIN_TASK
{
    IDLE,
    STARTUP,
    PF1_FIND,
    PF1_UPDATE
}

public enum FileKeepPath
{
    NO,
    YES
}

public enum FileKeepExt
{
    NO,
    YES
}

public enum CF_SIZE_TYPE
{
    Fixed,
    FIXED = Fixed
}

public enum UG_KEEP_ASPECT_RATIO
{
    NO,
    YES
}

public enum STATUSLOG_LABEL_TYPE
{
    GENERAL,
    PASS,
    FAIL,
    CLEAR
}

public enum ProcessWaitForExit
{
    NO,
    YES
}

public enum ProcessCreateWindow
{
    NO,
    YES
}

public enum ProcessUseShell
{
    NO,
    YES
}

public enum ProcessElevateToAdmin
{
    NO,
    YES
}

public enum TimerID
{
}

public enum Bits_Disp_Format
{
    no_YES,
    zero_one,
    off_ON,
    sw_symbol01,
    hex07FFF
}

public enum SIGNED
{
    NO,
    YES
}

public enum Endian
{
    BIG,
    LITTLE
}

/// <summary>
/// One bit field for Utils.Convert_ValueBits_ToStrings: bit_qty bits starting at start_bit, shown
/// in the given format.
/// </summary>
public class ValueBits_Ctrl
{
    public int start_bit;
    public int bit_qty;
    public Bits_Disp_Format bits_disp_format;

    public ValueBits_Ctrl(int _start_bit, int _bit_qty, Bits_Disp_Format _bits_disp_format)
    {
        start_bit = _start_bit;
        bit_qty = _bit_qty;
        bits_disp_format = _bits_disp_format;
    }
}

/// <summary>
/// The two byte tables of the table-driven CRC-16 in Utils.Crc16 (reflected polynomial 0xA001):
/// row 0 holds the low byte and row 1 the high byte of each of the 256 entries.
/// </summary>
public class Crc16_Lookup
{
    public static readonly byte[,] Values = Values_Build();

    static byte[,] Values_Build()
    {
        byte[,] values = new byte[2, 256];

        for (int i = 0; i < 256; i++)
        {
            int entry = i;
            for (int bit = 0; bit < 8; bit++)
            {
                if ((entry & 0x0001) != 0) entry = (entry >> 1) ^ 0xA001;
                else entry = entry >> 1;
            }
            values[0, i] = (byte)(entry & 0xFF);
            values[1, i] = (byte)(entry >> 8);
        }
        return (values);
    }
}

/// <summary>
/// One Flash Magic command line recipe, named for Utils.FlashMagic_Run; each other field is one
/// command of the programmer's command line.
/// </summary>
public class FlashMagic_Rules
{
    public string name;
    public string timeouts;
    public string hardware;
    public string com;
    public string device;
    public string erase;
    public string hexfile;
    public string verify;

    public FlashMagic_Rules(string _name, string _timeouts, string _hardware, string _com, string _device, string _erase, string _hexfile, string _verify)
    {
        name = _name;
        timeouts = _timeouts;
        hardware = _hardware;
        com = _com;
        device = _device;
        erase = _erase;
        hexfile = _hexfile;
        verify = _verify;
    }
}

/// <summary>
/// A Modbus map as Utils.ModbusMapInfo_Get_All reads it: one slot per register row in each array,
/// and the bit description sets by key.
/// </summary>
public class ModbusMapInfo
{
    public int[] reg_addr;
    public string[][] reg_name_list;
    public string[] reg_desc;
    public string[][] reg_desc_list;
    public string[] bit_desc_ref;
    public string[][] bit_desc_list;
    public string[] special_data_1;
    public Dictionary<string, string[]> reg_bit_dictionary;
    public string map_version;

    public ModbusMapInfo(int rows)
    {
        reg_addr = new int[rows];
        reg_name_list = new string[rows][];
        reg_desc = new string[rows];
        reg_desc_list = new string[rows][];
        bit_desc_ref = new string[rows];
        bit_desc_list = new string[rows][];
        special_data_1 = new string[rows];
        reg_bit_dictionary = new Dictionary<string, string[]>();
        map_version = "";
    }

    /// <summary>
    /// A key seen again replaces the bit names stored before.
    /// </summary>
    public void RegisterBitDictionary_Add(string key, string[] bit_desc)
    {
        reg_bit_dictionary[key] = bit_desc;
    }
}

/// <summary>
/// What Utils.ModbusMapInfo_Get_ItemSet returns for one register; the empty form stands for an
/// unknown register.
/// </summary>
public class ModbusMapInfo_Item
{
    public string reg_name;
    public string reg_desc;
    public string[] reg_desc_list;
    public string[] bit_desc_list;
    public string special_data_1;

    public ModbusMapInfo_Item()
    {
        reg_name = "";
        reg_desc = "";
        reg_desc_list = new string[0];
        bit_desc_list = new string[0];
        special_data_1 = "";
    }

    public ModbusMapInfo_Item(string _reg_name, string _reg_desc, string[] _reg_desc_list, string[] _bit_desc_list, string _special_data_1)
    {
        reg_name = _reg_name;
        reg_desc = _reg_desc;
        reg_desc_list = _reg_desc_list;
        bit_desc_list = _bit_desc_list;
        special_data_1 = _special_data_1;
    }
}

/// <summary>
/// What Utils.System_Information reads off this machine for the restricted access check.
/// </summary>
public class Sys_Info
{
    public bool the_special;
    public string user_domain_name;
    public string vpn_key;
    public string computer_name;
}
