/*
 * Names five video standards with fixed values 0 to 4; each name except Unknown carries a frame
 * width and height.
 */
using ExtendedInterface;
using System.Resources;
using System.ComponentModel.Design;
using System.Security.Policy;

// Summary:
//     PritaRo
namespace PritaRo
{
	// Summary:
	//     EStandard enum
	public enum EStandard
	{
		PAL720x576		= 0,
		NTSC720x480		= 1,
		PALHALF352x576	= 2,
		NTSCHALF352x480	= 3,
		Unknown			= 4
	}
}
