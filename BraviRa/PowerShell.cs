using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;
using System.Security.Principal;
using CommandLine.Utility;
using ReqRespDNClient;

namespace BraviRa
{
	/// <summary>
	/// PSHELL_MON and PSHELL_ACT: the settings archive named by -DEXID is fetched, its SCRIPT run with
	/// a PSMonScriptObj as $obj, and the results (for an action only the errors) PUT back under the DEXID.
	/// </summary>
	public class PowerShell
	{
		const int RID_DATA_EXCHANGE_PUT = 34;
		const int RID_DATA_EXCHANGE_GET = 35;
		const int LOGON32_LOGON_INTERACTIVE = 2;
		const int LOGON32_PROVIDER_DEFAULT = 0;

		[DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool CloseHandle(IntPtr handle);

		/// <summary>
		/// Monitor run. On success the reply also carries the details, the fire-actions flag, the
		/// alert state and the per-item results.
		/// </summary>
		public static uint HandlePowerShellScriptMonitor(Arguments cmdLine, bool bDebugging)
		{
			return RunScript(cmdLine, bDebugging, true, "HandlePowerShellScriptMonitor");
		}

		public static uint HandlePowerShellScriptAction(Arguments cmdLine, bool bDebugging)
		{
			return RunScript(cmdLine, bDebugging, false, "HandlePowerShellScriptAction");
		}

		/// <summary>
		/// Return codes: 0 success, 6 no DEXID, 4 the settings GET failed, 5 an exception while
		/// loading or running. With 4 and 5 the errors are still PUT back. With 6 nothing is sent.
		/// </summary>
		private static uint RunScript(Arguments cmdLine, bool bDebugging, bool bMonitor, string caller)
		{
			string dexID = cmdLine["DEXID"];
			// Without a DEXID there is nothing to fetch or reply to, so no request is made at all.
			if (dexID == null || dexID.Length == 0)
				return 6;

			uint returnCode = 0;
			List<string> errors = new List<string>();
			PSMonScriptObj obj = null;
			ReqRespDNClient.Request reqSender = new ReqRespDNClient.Request();
			string xml = "";
			ReqRespDNClient.Request.rrCode statusOut = ReqRespDNClient.Request.rrCode.S_SUCCESS;
			if (!reqSender.SendRequest(RID_DATA_EXCHANGE_GET, string.Format("<DEXID>{0}</DEXID>", dexID), ref xml, ref statusOut, true, caller))
			{
				errors.Add(string.Format("Failed to get the script settings for DEXID {0}, code {1}", dexID, statusOut));
				returnCode = 4;
			}
			else
			{
				try
				{
					obj = new PSMonScriptObj(bDebugging, xml);

					//run as the archive's user unless told not to or none is given
					XMLArchive settings = new XMLArchive(eXMLArchiveMode.eLoad);
					settings.SetXML(xml);
					string user = "", domain = "", password = "";
					settings.ReadFromArchive("USER", ref user, "");
					settings.ReadFromArchive("DOMAIN", ref domain, "");
					settings.ReadFromArchive("PASSWORD", ref password, "");
					WindowsImpersonationContext impersonation = null;
					// An empty USER means the script runs under the process's own identity.
					if (!obj.m_bSkipImpersonate && user.Length != 0)
					{
						IntPtr token;
						if (!LogonUser(user, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
							throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
						impersonation = WindowsIdentity.Impersonate(token);
						CloseHandle(token);
					}
					// Undo sits in a finally, so a failing script never leaves the thread
					// impersonating.
					try
					{
						using (Runspace runspace = RunspaceFactory.CreateRunspace())
						{
							runspace.Open();
							// The script reads its settings from $obj and reports its results by
							// setting members on it.
							runspace.SessionStateProxy.SetVariable("obj", obj);
							using (System.Management.Automation.PowerShell ps = System.Management.Automation.PowerShell.Create())
							{
								ps.Runspace = runspace;
								ps.AddScript(obj.Script);
								ps.Invoke();
								// This collects only the non-terminating errors the script wrote.
								// A terminating error surfaces as an exception and ends in code 5.
								if (!obj.IgnoreScriptErrors)
								{
									foreach (ErrorRecord er in ps.Streams.Error)
										errors.Add(er.ToString());
								}
							}
						}
					}
					finally
					{
						if (impersonation != null)
							impersonation.Undo();
					}
				}
				catch (Exception e)
				{
					ReqRespDNClient.Request.RecordErrMsg(caller, e.Message + "    " + e.StackTrace);
					errors.Add(string.Format("Failed to run the script for DEXID {0}. {1}", dexID, e.Message));
					returnCode = 5;
				}
			}
			if (bDebugging)
				ReqRespDNClient.Request.RecordErrMsg(caller, string.Format("DEXID {0}: code {1}, {2} error(s)", dexID, returnCode, errors.Count));

			XMLArchive archive = new XMLArchive(eXMLArchiveMode.eSave);
			// obj is read only when returnCode is 0, which means it was built and the script ran.
			// Failed runs send only the error list.
			if (bMonitor && returnCode == 0)
			{
				archive.WriteToArchive("DETAILS", obj.Details);
				archive.WriteToArchive("FIREACTIONS", (uint)(obj.FireActions ? 1 : 0));
				archive.WriteToArchive("ALERTSTATE", obj.alertState);
				archive.WriteToArchive("RESULTCOUNT", (uint)obj.multiResults.Count);
				foreach (PSMonScriptObj.MonitorMultiResults r in obj.multiResults)
				{
					using (XMLStartElement e = new XMLStartElement(archive, "Obj-Result"))
					{
						archive.WriteToArchive("ITEM", r.Item);
						archive.WriteToArchive("DETAILS", r.Details);
						archive.WriteToArchive("FIREACTIONS", (uint)(r.FireActions ? 1 : 0));
					}
				}
			}
			// ERRCOUNT comes before the Obj-Error elements so the reader knows how many to expect.
			archive.WriteToArchive("ERRCOUNT", (uint)errors.Count);
			foreach (string err in errors)
			{
				using (XMLStartElement e = new XMLStartElement(archive, "Obj-Error"))
				{
					archive.WriteToArchive("ERRINFO", err);
				}
			}
			string strOut = null;
			// The PUT result is not checked. The return code reflects only fetching and running
			// the script.
			reqSender.SendRequest(RID_DATA_EXCHANGE_PUT, string.Format("<DEXID>{0}</DEXID><DATA>{1}</DATA>", dexID, archive.GetXML()), ref strOut, ref statusOut, true, caller);
			return returnCode;
		}
	}
}
