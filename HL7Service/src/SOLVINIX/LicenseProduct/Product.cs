/*
 * Holds the compile-time constants used to license this component: the product and component codes
 * and short names, the trial length of 30 days, and a trial run count of -1. It also names the
 * registry paths, prefix, marker values and value names used for license data, and where the
 * license file is looked for. Since the constants are const, code that uses them receives their
 * values at compile time, so a change only takes effect once that code is rebuilt.
 */
using System.ServiceProcess;


using HL7MSG;
using IHL7;
using DAL;
using HL7MAPPING;
using SOLVINIX.LicenseLib;

namespace SOLVINIX.LicenseProduct
{
	public class Product
	{

		#region CUSTOMIZE FOR EACH PRODUCT
		public const string PRODUCT_CODE = "RZHL7Kit2017";
		public const string PRODUCT_COMPONENT_CODE = "HL7Service";
		#endregion
		
		#region "Trial"
		public const int TRIAL_PERIOD_DAYS = 30;
		public const int TRIAL_PERIOD_RUNS = -1;
		#endregion

		#region "Registry"
		/// <summary>
		/// Both registry paths are under HKEY_LOCAL_MACHINE, so writing to them needs machine-wide
		/// rights.
		/// </summary>
		public const		string	REGISTRY_PATH_MAIN 		= @"HKEY_LOCAL_MACHINE\SOFTWARE\SOLVINIX\HL7KitPro\";
		public const 		string	REGISTRY_PATH_OTHER		= @"HKEY_LOCAL_MACHINE\SOFTWARE\SOLVINIX\";
		public const		string	REGISTRY_PREFIX 			= "MS";
		public const 		string	BOGUS_VALUE 			= "Ax6583jdo"; 
		public const		string	TRIAL_VALUE 			= "po9023jdY12dd";
		public const 		string	PERM_VALUE 				= "Pe5h8hhs2q";
		public const		string	KEY_REGISTRY_SERIAL_NUMBER	= "SN";
		public const		string	KEY_REGISTRY_LICENSE_TYPE	= "TYPE";
		public const		string	KEY_REGISTRY_INSTALL_DATE	= "TIME";
		public const		string	KEY_REGISTRY_TOTAL_RUNS	= "RUNS";
		public const		string	KEY_REGISTRY_TOTAL_RUNS_OTHER	= "MSVERIFY";
		public const		string	KEY_REGISTRY_LICENSE_CSV	= "CSV";
		public const		string	KEY_REGISTRY_LICENSE_ACK	= "ACK";
		#endregion

		#region "Licensings"
		public const PathToLicense PATH_TO_LICENSE = PathToLicense.EXEFolder;
		#endregion

		public const string PRODUCT_SHORT_NAME = @"RZHL7Kit2017";
		public const string COMPANY_SHORT_NAME = @"DALVONEX";
	}
}
