/*
 * Each member holds its own bit, so options combine into one integer mask.
 */
using System.Windows.Forms;

namespace PelleRa.Public {
	public enum frameChBox {
		IsBorder = 0x01,
		IsTable = 0x02,
		IsTitle = 0x04,
		IsProjName = 0x08,
		IsPouName = 0x10,
		IsFileName = 0x20,
		IsDate = 0x40,
		IsPage = 0x80
	}
}
