/*
 * Field-only holders: one for serial-port settings using System.IO.Ports parity and stop-bit
 * types, one for three matching boolean flags.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;

public class SD_Config_Read
{
	public String comport;
	public int baudrate;
	public String bitprotocol;
	public int databits; 
	public Parity parity;
	public StopBits stopbits;
}

internal class UI_Update_Triggers
{
	public Boolean comport;
	public Boolean baudrate;
	public Boolean bitprotocol;
}
