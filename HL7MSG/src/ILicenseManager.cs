/*
 * License check hook. The delegate and the interface method both take an int named inc.
 */
namespace HL7MSG
{
	#region CheckLicenseViolation
	public delegate void CheckLicenseViolation(int inc);
	#endregion

	public interface ILicenseManager
	{		
		bool Check(int inc);
	}
}
