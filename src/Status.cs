/*
 * Holds one STATUS value, which starts as STATUS.NONE.
 */
using System.Data.Common;
using System.Windows.Forms;

public class Status
{
	public STATUS status;

	public Status()
	{
		status = STATUS.NONE;
	}
}
