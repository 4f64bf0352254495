using System;
using System.Web;
using System.Management.Automation;
using System.IO;
using ReqRespDNClient;
using System.Collections.Generic;
using System.Collections;


namespace BraviRa
{
	#region CLASS DEFINITION - PowerShell SCRIPT OBJ
	/// <summary>
	/// Helper object handed to a monitoring script. The constructor fills it from the settings
	/// archive, and each service call builds a new Request. Results go back through Details,
	/// FireActions, alertState and multiResults.
	/// </summary>
	public class PSMonScriptObj
	{
		#region CONSTANTS
		/// <summary>
		/// Request IDs sent to the service. Each one must match the ID the service expects for that
		/// operation, so changing a value sends the body to a different handler.
		/// </summary>
		const int RID_PING_HOST = 6;
		const int RID_CLIENT_LOGIN = 30;
		const int RID_SECURE_PING_HOST = 32;
		const int RID_DATA_EXCHANGE_PUT = 34;
		const int RID_DATA_EXCHANGE_GET = 35;
		const int RID_GET_LONG_RUNNING_TXN_RESULT = 40;
		const int RID_GET_MONITOR_STATUS = 202;
		const int RID_SEND_DEVICE_PROPS = 232;
		const int RID_PS_GETSTATID = 248;
		const int RID_PS_RECORDSTAT = 249;
		const int RID_PS_GETSCRIPTDATA = 250;
		const int RID_PS_STORESCRIPTDATA = 251;
		const int RID_SEND_EMAIL = 252;
		const int RID_GET_CUSTOM_PROP = 278;
		const int RID_SIMPLE_GET_PROP_FOR_SERVER = 318;
		const int RID_SET_CUSTOM_PROP = 325;
		const int RID_TO_LOG = 350;
		const int RID_RUN_ACTION = 383;
		const int RID_SET_MONITOR_STATUS = 412;
		const int RID_GET_CREDENTIALS_FOR_SCRIPT = 534;
		#endregion CONSTANTS

		#region Credentials
		/// <summary>
		/// Returns false and leaves all three outputs empty if the request fails or the service
		/// replies with anything but S_SUCCESS. Unlike the Target* properties, this method does
		/// not check m_bAllowCredsAccess.
		/// </summary>
		public bool GetCredentials(string serverNameOrKey, CredType ct, out string username, out string domainOrInformation, out string password)
		{
			// The out values are set before any return, so a failed call still gives the caller
			// empty strings rather than unassigned ones.
			username = "";
			domainOrInformation = "";
			password = "";
			ReqRespDNClient.Request request = new ReqRespDNClient.Request();
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;

			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Requesting Creds for {0}, type={1}", serverNameOrKey, ct.ToString()));

			String sTemp = "";
			// The key and type go into the XML body without escaping. A key that contains '<' or
			// '&' changes the shape of the request.
			if (!request.SendRequest(RID_GET_CREDENTIALS_FOR_SCRIPT, String.Format("<KEY>{0}</KEY><CTYPE>{1}</CTYPE>", serverNameOrKey, ct.ToString()), ref sTemp, ref retCode, true, "PSMonScriptObj"))
			{
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Can't Retrieve Creds RETURN CODE:{0}]", retCode));
				return false;
			}
			// A request can be sent successfully and still carry a failing code from the service,
			// so both checks are needed before the reply is parsed.
			if (retCode != ReqRespDNClient.Request.rrCode.S_SUCCESS)
			{
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Can't Retrieve Creds RETURN CODE:{0}]", retCode));
				return false;
			}
			XMLArchive theArch = new XMLArchive(eXMLArchiveMode.eLoad);
			theArch.SetXML(sTemp);

			// Missing U, D or P elements come back as empty strings, and the call still returns
			// true.
			theArch.ReadFromArchive("U", ref username, "");
			theArch.ReadFromArchive("D", ref domainOrInformation, "");
			theArch.ReadFromArchive("P", ref password, "");

			return true;
		}

		#endregion

		#region Enumerations
		/// <summary>
		/// One entry per ReportResults call, holding the Details and FireActions values as they
		/// were at that moment.
		/// </summary>
		public class MonitorMultiResults
		{
			public string Details = "";
			public bool FireActions;
			public string Item = "";
		}

		/// <summary>
		/// Values 4, 5 and 7 through 16 have no names here. GetMonitorStatus can still return them,
		/// because it casts whatever number the service sends.
		/// </summary>
		public enum MonitorStatusCodes
		{
			msUNKNOWN,
			msOK,
			msALERT,
			msERROR,
			/// <summary>
			/// The explicit values must match the numbers the service uses, since statuses travel
			/// as plain integers.
			/// </summary>
			msDISABLED = 6,
			msALERT_GREEN = 17,
			msALERT_RED = 18
		}

		/// <summary>
		/// The kinds of credentials GetCredentials asks the service for; the name is sent as CTYPE.
		/// </summary>
		public enum CredType
		{
			Windows,
			VMware
		}
		#endregion Enumerations

		#region Member Variables
		private string m_compName;
		private string m_alias;
		private UInt32 m_compID = 0;
		private UInt32 m_monID = 0;
		private string m_groupPath;
		private string m_monTitle;

		private string m_userDomainMightBeBlank;
		private string m_userNameMightBeBlank;
		private string m_userPasswordMightBeBlank;
		private string m_varsXML;
		private string m_script;
		/// <summary>
		/// Set only from the settings archive (AC), so a script cannot open the Target* properties itself.
		/// </summary>
		private bool m_bAllowCredsAccess = false;
		public bool m_bSkipImpersonate = false;
		#endregion Member Variables

		#region Properties

		/// <summary>
		/// The Name of the target Computer/Network Resource being monitored.
		/// </summary>
		public string ComputerName
		{
			get
			{
				return m_compName;
			}
		}

		/// <summary>
		/// The Name of the target Computer/Network Resource being monitored.
		/// </summary>
		public string ComputerAlias
		{
			get
			{
				return m_alias;
			}
		}

		/// <summary>
		/// This is the MachineID - a uniquely generated number by the service.
		/// </summary>
		public UInt32 MachineID
		{
			get
			{
				return m_compID;
			}
		}

		/// <summary>
		/// This is the MonID - a uniquely generated number by the service.
		/// </summary>
		public UInt32 MonID
		{
			get
			{
				return m_monID;
			}
		}

		/// <summary>
		/// This is the Group Path used to organize the Computer in relation to the overall monitoring hierarchy.
		/// </summary>
		public string GroupPath
		{
			get
			{
				return m_groupPath;
			}
		}

		/// <summary>
		/// The Monitor Title used to describe the running instance of the monitor tied to certain Computer.
		/// </summary>
		public string MonTitle
		{
			get
			{
				return m_monTitle;
			}
		}

		/// <summary>
		/// The Target Domain used to run the power shell script. Only available when credential access is allowed.
		/// </summary>
		public string TargetDomain
		{
			get
			{
				// While access is not allowed, the Target* properties return the literal text "Not
				// Available" rather than an empty string, so scripts cannot tell a blank
				// credential from a hidden one by emptiness.
				if (m_bAllowCredsAccess)
					return m_userDomainMightBeBlank;

				return "Not Available";
			}
		}

		/// <summary>
		/// The Target Username used to run the power shell script. Only available when credential access is allowed.
		/// </summary>
		public string TargetUsername
		{
			get
			{
				if (m_bAllowCredsAccess)
					return m_userNameMightBeBlank;

				return "Not Available";
			}
		}

		/// <summary>
		/// The Target Password used to run the power shell script. Only available when credential access is allowed.
		/// </summary>
		public string TargetPassword
		{
				get
				{
					if (m_bAllowCredsAccess)
						return m_userPasswordMightBeBlank;

					return "Not Available";
				}
		}

		/// <summary>
		/// The Variables XML in the script that are specifically set for the monitor. This is all the variables sent down into the DLL.
		/// </summary>
		private string VarsXML
		{
			get
			{
				return m_varsXML;
			}
		}

		/// <summary>
		/// The Full PowerShell script retrieved directly from the monitor setup.
		/// </summary>
		public string Script
		{
			get
			{
				return m_script;
			}
		}


		/// <summary>
		/// "messy" way to do the return codes since we are using a "string" based returned value.
		/// Also - provide a list of possible codes.
		/// </summary>
		public PSMonScriptObj.MonitorStatusCodes msOK
		{
			// These properties let a script reach the enum values through the object, for example
			// $obj.msOK, without naming the nested enum type.
			get
			{
				return PSMonScriptObj.MonitorStatusCodes.msOK;
			}
		}

		/// <summary>
		/// "messy" way to do the return codes since we are using a "string" based returned value.
		/// Also - provide a list of possible codes.
		/// </summary>
		public PSMonScriptObj.MonitorStatusCodes msALERT
		{
			get
			{
				return PSMonScriptObj.MonitorStatusCodes.msALERT;
			}
		}

		/// <summary>
		/// "messy" way to do the return codes since we are using a "string" based returned value.
		/// Also - provide a list of possible codes.
		/// </summary>
		public PSMonScriptObj.MonitorStatusCodes msERROR
		{
			get
			{
				return PSMonScriptObj.MonitorStatusCodes.msERROR;
			}
		}

		/// <summary>
		/// "messy" way to do the return codes since we are using a "string" based returned value.
		/// Also - provide a list of possible codes.
		/// </summary>
		public PSMonScriptObj.MonitorStatusCodes msUNKNOWN
		{
			get
			{
				return PSMonScriptObj.MonitorStatusCodes.msUNKNOWN;
			}
		}

		/// <summary>
		/// "messy" way to do the return codes since we are using a "string" based returned value.
		/// Also - provide a list of possible codes.
		/// </summary>
		public PSMonScriptObj.MonitorStatusCodes msDISABLED
		{
			get
			{
				return PSMonScriptObj.MonitorStatusCodes.msDISABLED;
			}
		}

		/// <summary>
		/// "messy" way to do the return codes since we are using a "string" based returned value.
		/// Also - provide a list of possible codes.
		/// </summary>
		public PSMonScriptObj.MonitorStatusCodes msALERT_GREEN
		{
			get
			{
				return PSMonScriptObj.MonitorStatusCodes.msALERT_GREEN;
			}
		}

		/// <summary>
		/// "messy" way to do the return codes since we are using a "string" based returned value.
		/// Also - provide a list of possible codes.
		/// </summary>
		public PSMonScriptObj.MonitorStatusCodes msALERT_RED
		{
			get
			{
				return PSMonScriptObj.MonitorStatusCodes.msALERT_RED;
			}
		}

		#endregion Properties

		#region VARIABLES
		/// <summary>
		/// Details, FireActions and alertState are the script's outputs and are read back after the
		/// script runs. Var0..Var9 hold the monitor variables read by Serialize.
		/// </summary>
		public string Details = "";
		public string Var0 = "";
		public string Var1 = "";
		public string Var2 = "";
		public string Var3 = "";
		public string Var4 = "";
		public string Var5 = "";
		public string Var6 = "";
		public string Var7 = "";
		public string Var8 = "";
		public string Var9 = "";
		public List<MonitorMultiResults> multiResults = new List<MonitorMultiResults>();
		public bool FireActions = false;
		public bool IgnoreScriptErrors = false;
		public bool bDebugging = false;
		public int alertState = 0;
		#endregion VARIABLES

		#region CLASS SPECIFIC FUNCTIONS
		/// <summary>
		/// Parsing happens in the constructor, so every property is already filled from
		/// varsArchiveXML before a script can use the object.
		/// </summary>
		public PSMonScriptObj(bool bDeg, string varsArchiveXML)
		{
			//Setup Debugging
			bDebugging = bDeg;

			m_varsXML = varsArchiveXML;

			XMLArchive varsArchive = new XMLArchive(eXMLArchiveMode.eLoad);
			// Sets the XML into the DLL variable set.
			varsArchive.SetXML(varsArchiveXML);

			Serialize(varsArchive);

			// This is logged every time, whether or not debugging is on.
			ReqRespDNClient.Request.RecordErrMsg("HandlePowerShellScriptMonitor", string.Format("Received script for monitor MID {0}, CID {1}", this.m_monID, this.m_compID));
		}

		/// <summary>
		/// Retrieves the PowerShell Script and all the Variables it uses from the returned XML passed to the DLL within a designated archive string.
		/// </summary>
		private void Serialize(XMLArchive arch)
		{
			// These flags arrive as unsigned integers, and only the value 1 turns a flag on. Any
			// other value, 2 included, leaves it off.
			uint uiAllowCredsAccess = 0;
			uint uiSkipImpersonate = 0;
			uint uiVarCount = 0;

			//Obtain the script from the Monitor Setting
			arch.ReadFromArchive("SCRIPT", ref m_script, "");
			arch.ReadFromArchive("MONID", ref m_monID, 0);
			arch.ReadFromArchive("COMPUTER", ref m_compName, "");
			arch.ReadFromArchive("MACHINEID", ref m_compID, 0);
			arch.ReadFromArchive("USER", ref m_userNameMightBeBlank, "");
			arch.ReadFromArchive("DOMAIN", ref m_userDomainMightBeBlank, "");
			arch.ReadFromArchive("PASSWORD", ref m_userPasswordMightBeBlank, "");
			arch.ReadFromArchive("GROUPPATH", ref m_groupPath, "");
			arch.ReadFromArchive("MONTITLE", ref m_monTitle, "");
			arch.ReadFromArchive("AC", ref uiAllowCredsAccess, 0);
			arch.ReadFromArchive("SKIPIMPERSONATE", ref uiSkipImpersonate, 0);

			//Obtain Variables used in the PowerShell Script
			arch.ReadFromArchive("VARCOUNT", ref uiVarCount, 0);

			// VARCOUNT can be larger than 10. Entries from VAR10 on are read but dropped, because
			// the switch has no case for them. A count below 10 leaves the remaining Var fields as
			// "".
			for (uint j = 0; j < uiVarCount; j++)
			{
				string tempString = "";
				arch.ReadFromArchive(string.Format("VAR{0}", j), ref tempString, "");
				switch (j)
				{
					case 0:
						Var0 = tempString;
						break;
					case 1:
						Var1 = tempString;
						break;
					case 2:
						Var2 = tempString;
						break;
					case 3:
						Var3 = tempString;
						break;
					case 4:
						Var4 = tempString;
						break;
					case 5:
						Var5 = tempString;
						break;
					case 6:
						Var6 = tempString;
						break;
					case 7:
						Var7 = tempString;
						break;
					case 8:
						Var8 = tempString;
						break;
					case 9:
						Var9 = tempString;
						break;
				}
			}

			//Alias is stored in the archive sent to the DLL
			arch.ReadFromArchive("ALIAS", ref m_alias, "");

			//Allow Credential Access
			if (uiAllowCredsAccess == 1)
				m_bAllowCredsAccess = true;
			//Skip Impersonate
			if (uiSkipImpersonate == 1)
				m_bSkipImpersonate = true;

			return;
		}

		/// <summary>
		/// "messy" way to do the return code that is accessed via the PowerShell Script.
		/// </summary>
		/// <param name="monState"></param>
		public void SetMonitorStatus(MonitorStatusCodes monState)
		{
			// Only OK and ERROR are kept as they are. Every other code, UNKNOWN, DISABLED,
			// ALERT_GREEN and ALERT_RED included, is stored as ALERT (2).
			switch (monState)
			{
				case (MonitorStatusCodes.msOK):
					alertState = Convert.ToInt16(MonitorStatusCodes.msOK);
					break;
				case (MonitorStatusCodes.msERROR):
					alertState = Convert.ToInt16(MonitorStatusCodes.msERROR);
					break;
				default:
					alertState = Convert.ToInt16(MonitorStatusCodes.msALERT);
					break;
			}
		}
		#endregion CLASS SPECIFIC FUNCTIONS

		#region COMMAND PASSED - SERVICE REQUEST QUERIES
		/// <summary>
		/// Service will return the ID for the Stat name passed to it.
		/// </summary>
		public UInt32 GetStatID(string name)
		{
			// Starts at "0" so that a failed request, if it leaves the reply untouched, converts
			// to stat ID 0.
			string reply = "0";
			ReqRespDNClient.Request request = new ReqRespDNClient.Request();
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;


			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Requesting STATID [MONID:{0}; NAME:{1}; STATID:{2}]", MonID, name, reply));
			if (!request.SendRequest(RID_PS_GETSTATID, String.Format("<MONID>{0}</MONID><STATNAME>{1}</STATNAME>", MonID, name), ref reply, ref retCode, true, "PSMonScriptObj"))
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Can't Retrieve STATID [MONID:{0}; NAME:{1}; STATID:{2}; RETURN CODE:{3}]", MonID, name, reply, retCode));
			else if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Retrieved STATID [MONID:{0}; NAME:{1}; STATID:{2}; RETURN CODE:{3}]", MonID, name, reply, retCode));

			// Convert.ToUInt32 throws FormatException on a reply that is not numeric, and
			// OverflowException on a value outside 0..4294967295.
			return System.Convert.ToUInt32(reply);
		}

		/// <summary>
		/// RID_PS_RECORDSTAT
		/// The returned StatID from the GetStatID then directed to the service to store this information into the database.
		/// </summary>
		public void RecordStat(UInt32 statID, float objectValue)
		{
			string reply = "";
			ReqRespDNClient.Request request = new ReqRespDNClient.Request();
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;

			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Sending Data from RecordStat [MONID:{0}; STATID:{1}]", MonID, statID));

			// "F7" writes seven decimals, so 1.5f becomes "1.5000000", always with a '.' whatever
			// the current culture.
			string Body = String.Format("<STATID>{0}</STATID><VAL>{1}</VAL>", System.Convert.ToString(statID), objectValue.ToString("F7", System.Globalization.CultureInfo.InvariantCulture));

			if (!request.SendRequest(RID_PS_RECORDSTAT, Body, ref reply, ref retCode, true, "PSMonScriptObj"))
			{
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Failed to Send Data from RecordStat. [MONID:{0}; STATID:{1}; RETURN CODE:{2}]", MonID, statID, retCode));
				return;
			}

			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Sent Data from RecordStat. [MONID:{0}; STATID:{1}; RETURN CODE:{2}]", MonID, statID, retCode));

			return;
		}


		/// <summary>
		/// The normal return from the service is JUST THE VALUE - normally the service returns null if nothing...
		/// For the PowerShell Script Object - I decided to make the return empty rather than null
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public string GetValue(string name)
		{
			string value = "";
			ReqRespDNClient.Request request = new ReqRespDNClient.Request();
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;
			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Getting Stored Value for GetValue. [MONID:{0}; NAME:{1}; DATA:{2}]", MonID, name, value));
			// The reply is returned as it stands, even on failure, so a script can get back
			// whatever the request left in value.
			if (!request.SendRequest(RID_PS_GETSCRIPTDATA, String.Format("<MONID>{0}</MONID><NAME>{1}</NAME>", MonID, name), ref value, ref retCode, true, "PSMonScriptObj"))
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Failed to Get Stored Value for GetValue. [MONID:{0}; NAME:{1}; RETURN CODE:{2}; DATA:{3}]", MonID, name, retCode, value));
			else if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Received Stored Value for GetValue. [MONID:{0}; NAME:{1}; RETURN CODE:{2}; DATA:{3}]", MonID, name, retCode, value));

			return value;
		}

		/// <summary>
		/// RID_SET_CUSTOM_PROP
		/// </summary>
		/// <param name="computerID"></param>
		/// <param name="propName"></param>
		/// <param name="propVal"></param>
		public void SetComputerCustomPropByID(int computerID, string propName, string propVal)
		{
			string reply = "";
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;
			ReqRespDNClient.Request request = new ReqRespDNClient.Request();
			// 0 means the current computer, so computer ID 0 itself can never be targeted.
			if (computerID == 0) //Default - current Computer from the ScriptObj. It has to have a value of zero - the default.
				computerID = Convert.ToInt32(m_compID);

			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Setting Custom Value for CustomProp. [CID:{0}; NAME:{1}; DATA:{2}]", computerID, propName, reply));

			if (!request.SendRequest(RID_SET_CUSTOM_PROP, String.Format("<TYPE>C</TYPE><ID>{0}</ID><NAME>{1}</NAME><VAL>{2}</VAL>", computerID, propName, System.Security.SecurityElement.Escape(propVal)), ref reply, ref retCode, true, "PSMonScriptObj"))
			{
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Failed to Set Custom Value for CustomProp. [CID:{0}; NAME:{1}; VAL:{2}; RETURN CODE:{3}; DATA:{4}]", computerID, propName, propVal, retCode, reply));
				return;
			}
			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Received Custom Value for CustomProp. [CID:{0}; NAME:{1}; DATA:{2}]", computerID, propName, reply));

			return;
		}

		/// <summary>
		/// RID_SET_MONITOR_STATUS
		/// </summary>
		/// <param name="monitorID"></param>
		/// <param name="monStatus"></param>
		/// <param name="statusText"></param>
		public void ChangeMonitorStatus(int monitorID, MonitorStatusCodes monStatus, string statusText)
		{
			string reply = "";
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;
			ReqRespDNClient.Request request = new ReqRespDNClient.Request();


			// 0 means this monitor. CALLER and CALLERID always name the running monitor, even when
			// monitorID points to another one.
			if (monitorID == 0) //Default - current Monitor from the ScriptObj. It has to have a value of zero - the default.
				monitorID = Convert.ToInt32(m_monID);

			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Setting Status for Monitor. [MONID:{0}; STATUS:{1}; DATA:{2}]", monitorID, Convert.ToInt16(monStatus), reply));

			if (!request.SendRequest(RID_SET_MONITOR_STATUS, String.Format("<MID>{0}</MID><STAT>{1}</STAT><DESC>{2}</DESC><CALLER>{3}</CALLER><CALLERID>{4}</CALLERID>", monitorID, Convert.ToInt16(monStatus), System.Security.SecurityElement.Escape(statusText), m_monTitle, m_monID), ref reply, ref retCode, true, "PSMonScriptObj"))
			{
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Failed to Set Status for Monitor. [MONID:{0}; STATUS:{1}; STATUSTEXT:{2}; RETURN CODE:{3}; DATA:{4}]", monitorID, Convert.ToInt16(monStatus), statusText, retCode, reply));
				return;
			}
			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Received Status for Monitor. [MONID:{0}; STATUS:{1}; DATA:{2}]", monitorID, Convert.ToInt16(monStatus), reply));

			return;
		}

		/// <summary>
		/// Allows the ability to obtain a Custom Prop by name.
		/// </summary>
		/// <param name="name"></param>
		public string CustomProp(string name)
		{
			string value = "";
			ReqRespDNClient.Request request = new ReqRespDNClient.Request();
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;
			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Getting Custom Value for CustomProp. [MONID:{0}; NAME:{1}; DATA:{2}]", MonID, name, value));
			// OT 1 with OID = MonID looks up the property on the current monitor, not on the
			// computer.
			if (!request.SendRequest(RID_GET_CUSTOM_PROP, String.Format("<OID>{0}</OID><OT>1</OT><NAME>{1}</NAME>", MonID, name), ref value, ref retCode, true, "PSMonScriptObj"))
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Failed to Get Custom Value for CustomProp. [MONID:{0}; NAME:{1}; RETURN CODE:{2}; DATA:{3}]", MonID, name, retCode, value));
			else if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Received Custom Value for CustomProp. [MONID:{0}; NAME:{1}; RETURN CODE:{2}; DATA:{3}]", MonID, name, retCode, value));

			return value;
		}

		/// <summary>
		/// Adds the current Details and FireActions to the list of results for the given item.
		/// </summary>
		/// <param name="item"></param>
		public void ReportResults(string item = "")
		{
			MonitorMultiResults r1 = new MonitorMultiResults();
			r1.Details = this.Details;
			r1.FireActions = FireActions;
			r1.Item = item;

			multiResults.Add(r1);
		}

		/// <summary>
		/// RID_SIMPLE_GET_PROP_FOR_SERVER
		/// </summary>
		public string InventoryValue(UInt32 propertyID, UInt32 computerID = 0)
		{
			string value = "";
			ReqRespDNClient.Request request = new ReqRespDNClient.Request();
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;

			// 0 falls back to the current computer. Unlike SetComputerCustomPropByID, no cast is
			// needed because both values are UInt32.
			if (computerID == 0) //Default - current Computer from the ScriptObj. It has to have a value of zero - the default.
				computerID = m_compID;

			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Getting Inventory Value. [PropID:{0}; CompID:{1}]", propertyID, computerID));

			if (!request.SendRequest(RID_SIMPLE_GET_PROP_FOR_SERVER, String.Format("<PID>{0}</PID><CID>{1}</CID>", propertyID, computerID), ref value, ref retCode, true, "PSMonScriptObj"))
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Failed to Get Inventory Value. [PropID:{0}; CompID:{1}; RETURN CODE:{2}; DATA:{3}]", propertyID, computerID, retCode, value));
			else 
				if (bDebugging)
					ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Received Inventory Value. [PropID:{0}; CompID:{1}; RETURN CODE:{2}; DATA:{3}]", propertyID, computerID, retCode, value));

			return value;
		}

		/// <summary>
		/// RID_SEND_EMAIL
		/// </summary>
		public void SendMail(string toAddress, string fromAddress, string emailSubject, string emailBody)
		{
			string reply = "";
			ReqRespDNClient.Request request = new ReqRespDNClient.Request();
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;

			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Sending Email Inforamtion. [TO:{0}; FROM:{1}]", toAddress, fromAddress));

			if (!request.SendRequest(RID_SEND_EMAIL, String.Format("<TO>{0}</TO><FROM>{1}</FROM><SUBJECT>{2}</SUBJECT><BODY>{3}</BODY>", System.Security.SecurityElement.Escape(toAddress), System.Security.SecurityElement.Escape(fromAddress), System.Security.SecurityElement.Escape(emailSubject), System.Security.SecurityElement.Escape(emailBody)), ref reply, ref retCode, true, "PSMonScriptObj"))
			{
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Failed to Send Email Information to the service from SendMail. [TO:{0}; FROM:{1}; RETURN CODE:{2}]", toAddress, fromAddress, retCode));
				return;
			}

			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Sent Email Information to the service from SendMail. [TO:{0}; FROM:{1}; RETURN CODE:{2}]", toAddress, fromAddress, retCode));

			return;
		}

		/// <summary>
		/// RID_PS_STORESCRIPTDATA
		/// </summary>
		public void StoreValue(string name, string value)
		{
			string reply = "";
			ReqRespDNClient.Request request = new ReqRespDNClient.Request();
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;
			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Sending StoreValue to Service. [MONID:{0}; NAME:{1}]", MonID, name));
			// The trailing space after </VAL> is part of the body sent to the service.
			if (!request.SendRequest(RID_PS_STORESCRIPTDATA, String.Format("<MONID>{0}</MONID><NAME>{1}</NAME><VAL>{2}</VAL> ", MonID, name, System.Security.SecurityElement.Escape(value)), ref reply, ref retCode, true, "PSMonScriptObj"))
			{
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Failed to Send StoreValue to Service. [MONID:{0}; NAME:{1}; RETURN CODE:{2}]", MonID, name, retCode));
				return;
			}

			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Sent StoreValue to Service. [MONID:{0}; NAME:{1}; RETURN CODE:{2}]", MonID, name, retCode));

			return;
		}

		/// <summary>
		/// Allows the user to query the Status of another Monitor from the PowerShell Script by { Computer Name; Monitor Name;}
		/// The Monitor Status Value Passed to the Service is represented by the monitor.status real number stored into the database. 
		/// </summary>
		/// <param name="computerName"></param>
		/// <param name="monitorName"></param>
		/// <param name="value"></param>
		public PSMonScriptObj.MonitorStatusCodes GetMonitorStatus(string computerName, string monitorName, int value)
		{
			string retString = "";
			MonitorStatusCodes retReturn = MonitorStatusCodes.msUNKNOWN;

			ReqRespDNClient.Request request = new ReqRespDNClient.Request();
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;
			ReqRespDNClient.XMLArchive theArch = new ReqRespDNClient.XMLArchive(eXMLArchiveMode.eSave);

			theArch.WriteToArchive("OC", computerName);
			theArch.WriteToArchive("OSGuess", "");
			theArch.WriteToArchive("MT", monitorName);
			theArch.WriteToArchive("MTy", Convert.ToString(value), "eMonitorType");

			if (!request.SendRequest(RID_GET_MONITOR_STATUS, theArch.GetXML(), ref retString, ref retCode, true, "PSMonScriptObj"))
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", "Failed to send value to the service to save.");
			else
			{
				string beginTag = "<STAT>";
				string endTag = "</STAT>";

				string Status = "";

				// A reply without <STAT>…</STAT>, or with a failing code, leaves the status unknown.
				// A non-numeric status makes ToUInt16 throw, which is not caught here.
				if ((retCode == ReqRespDNClient.Request.rrCode.S_SUCCESS) && (retString.IndexOf(beginTag) != -1) && (retString.IndexOf(endTag) != -1))
				{
					Status = retString.Substring(retString.IndexOf(beginTag) + beginTag.Length);
					// Any 16-bit number is cast into the enum even if no member has that value.
					retReturn = (MonitorStatusCodes)Convert.ToUInt16(Status.Substring(0, Status.IndexOf(endTag)));
				}
			}

			return retReturn;
		}

		/// <summary>
		/// Sends a string to the Logging function of the Service
		/// </summary>
		/// <param name="value"></param>
		public void ToLog(string value)
		{
			string retString = "";
			// Every message gets this prefix so script output can be told apart in the service
			// log.
			string log = "MONITOR_SCRIPT_LOG: " + value;

			ReqRespDNClient.Request request = new ReqRespDNClient.Request();
			ReqRespDNClient.Request.rrCode retCode = ReqRespDNClient.Request.rrCode.S_SUCCESS;

			if (!request.SendRequest(RID_TO_LOG, String.Format("<MSG>{0}</MSG>", System.Security.SecurityElement.Escape(log)), ref retString, ref retCode, true, "PSMonScriptObj"))
			{
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Failed to send Monitor ToLog to Service. [MONID:{0}; RETURN CODE:{1}]", MonID, retCode));
				return;
			}

			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg("PSMonScriptObj", String.Format("Sent Monitor ToLog to Service. [MONID:{0}; RETURN CODE:{1}]", MonID, retCode));

			return;
		}

		/// <summary>
		/// Monitor Script Accessible resource - Returns the monitors of a computer keyed by monitor ID.
		/// </summary>
		/// <param name="compID"></param>
		/// <returns></returns>
		public Hashtable GetMonitorList(int compID = -1)
		{
			Hashtable returnMonitorList = new Hashtable();

			if (compID == -1)
				compID = Convert.ToInt32(MachineID);

			try
			{
				APICalls apiCalls = new APICalls();
				returnMonitorList = apiCalls.CreateMonitorList(compID, ComputerName);
			}
			catch (Exception e)
			{
				e.ToString();
			}

			return returnMonitorList;
		}

		/// <summary>
		/// -1 for either argument is sent as 0. Errors are swallowed, and an empty table is
		/// returned.
		/// </summary>
		public Hashtable GetServerList(int groupID = -1, int includeChildGroups = -1)
		{
			Hashtable returnServerList = new Hashtable();

			if (groupID == -1)
				groupID = 0;
			if (includeChildGroups == -1)
				includeChildGroups = 0;

			try
			{
				APICalls apiCalls = new APICalls();
				returnServerList = apiCalls.CreateServerList(groupID, includeChildGroups, ComputerName);
			}
			catch (Exception e)
			{
				e.ToString();
			}

			return returnServerList;
		}
		#endregion REQUESTS
	}
	#endregion CLASS DEFINITION - PowerShell SCRIPT OBJ
}
