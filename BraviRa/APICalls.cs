using System;
using System.Xml;
using ReqRespDNClient;
using System.Collections;

//--------------------------------------------
//This module is responsible for taking in API calls and implementing them.
//--------------------------------------------


/// <summary>
/// This module is responsible for taking in API calls and implementing them.
/// * ACK_ALERT - acknowledges an alert
/// * GET_SERVER_LIST - lists servers of a group
/// * GET_MONITOR_INFO - lists monitors of a computer
/// </summary>
namespace BraviRa
{
	/// <summary>
	/// Wraps external API requests. On failure the methods return partial results, or a table with
	/// one error-message key, instead of throwing.
	/// </summary>
	public class APICalls
	{

		/// <summary>
		/// External API - ACK_ALERT{&ERRID=[Error ID]&ACKALERTS=1/0&ACKBY=[User Acknowledging Alert]}
		/// === Input === 
		/// string errID - the Error ID of the alerted entry found in the database
		/// int ackAlerts = Whether or not alerts are acknowledged or not
		///		0 = Unacknowledged
		///		1 = Acknowledged
		/// string ackedBy = Who the acknowledgement was by
		/// 
		/// === Output ===
		/// Sends the request through the service and returns its reply; on failure a message telling what failed is appended.
		/// </summary>
		public string ackAlert(long errID, int ackAlerts, string ackedBy)
		{
			//Create XML return/output string
			string returnedString = "";
			try
			{
				string commandType = "APICalls-AcknowledgeAlert";
				ReqRespDNClient.Request apiRequest = new ReqRespDNClient.Request();

				if (!apiRequest.SendExternalAPIRequest("ACK_ALERT", ("&ERRID=" + errID + "&ACKALERTS=" + ackAlerts + "&ACKBY=" + ackedBy), ref returnedString, false, commandType))
				{
					ReqRespDNClient.Request.RecordErrMsg(commandType, String.Format("Failed to Acknowledge Alert. [Error ID:{0}; Acknowledge By:{1}]", errID, ackedBy));
					// The failure text is added after whatever reply text already came back, so
					// callers get both.
					returnedString = returnedString + String.Format("Failed to Acknowledge Alert. [Error ID:{0}; Acknowledge By:{1}]", errID, ackedBy);
				}
			}
			catch (Exception e)
			{
				e.ToString();
				returnedString = returnedString + String.Format("Failed to Acknowledge Alert. [Error ID:{0}; Acknowledge By:{1}]", errID, ackedBy);
			}
			return returnedString;
		}

		public Hashtable CreateServerList(int groupID, int includeChildGroups, string ComputerName)
		{
			Hashtable returnedServerList = new Hashtable();
			try
			{
				string returnedAPIString = "";  //Storage for the data
				string commandType = "APICalls-CreateServerList";
				string xmlSearchTag = "server";

				ReqRespDNClient.Request apiRequest = new ReqRespDNClient.Request();

				if (!apiRequest.SendExternalAPIRequest("GET_SERVER_LIST", ("&GID=" + groupID + "&ALL=" + includeChildGroups + "&XML=1"), ref returnedAPIString, false, commandType))
				{
					ReqRespDNClient.Request.RecordErrMsg(commandType, String.Format("Failed to get API Server Information output. [ComputerName:{0}; groupID:{1}]", ComputerName, groupID));
					// On failure the table holds a single key, the error message, mapped to null,
					// not server entries. A caller has to check for this case.
					returnedServerList.Add(String.Format("Failed to get API Server Information output. [ComputerName:{0}; groupID:{1}]", ComputerName, groupID), null);
				}
				else
					CreateAPIHashtable(xmlSearchTag, ref returnedAPIString, ref returnedServerList);
			}
			catch (Exception e)
			{
				e.ToString();
			}
			return returnedServerList;
		}

		public Hashtable CreateMonitorList(int compID, string ComputerName)
		{
			Hashtable returnMonitorList = new Hashtable();
			try
			{
				string returnedAPIString = "";  //Storage for the data
				string commandType = "APICalls-CreateMonitorList";
				string xmlSearchTag = "monitor";

				ReqRespDNClient.Request apiRequest = new ReqRespDNClient.Request();

				if (!apiRequest.SendExternalAPIRequest("GET_MONITOR_INFO", ("&CID=" + compID + "&FORMAT_DATE=1"), ref returnedAPIString, false, commandType))
				{
					ReqRespDNClient.Request.RecordErrMsg(commandType, String.Format("Failed to get API Monitor Information output. [ComputerName:{0}; MachineID:{1}]", ComputerName, compID));
					returnMonitorList.Add(String.Format("Failed to get API Monitor Information output. [ComputerName:{0}; MachineID:{1}]", ComputerName, compID), null);
				}
				else
					CreateAPIHashtable(xmlSearchTag, ref returnedAPIString, ref returnMonitorList);
			}
			catch (Exception e)
			{
				e.ToString();
			}
			return returnMonitorList;
		}

		/// <summary>
		/// This function serves the purpose of parsing the returned data onto it's individual list.
		/// </summary>
		/// <param name="returnedAPIString"></param>
		/// <param name="mainList"></param>
		public void CreateAPIHashtable(string xmlSearchTag, ref string returnedAPIString, ref Hashtable mainList)
		{
			try
			{
				string key = "";

				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(returnedAPIString);

				XmlNodeList nodes = doc.GetElementsByTagName(xmlSearchTag);

				// Each matched element becomes one entry: its ID attribute, matched without regard
				// to case, is the key, and its other attributes become an inner table.
				for (int i = 0; i < nodes.Count; i++)
				{
					Hashtable innerList = new Hashtable();

					foreach (XmlAttribute currentAttribute in nodes[i].Attributes)
					{
						string attribName = currentAttribute.Name.ToUpper();

						//There is a unique value...
						if (attribName == "ID")
							key = currentAttribute.Value.ToString();
						else
							innerList.Add(currentAttribute.Name.ToString(), currentAttribute.Value.ToString());
					}

					//Add hashtable to main list.
					mainList.Add(key, innerList);
				}
			}
			catch (Exception e)
			{
				e.ToString();
			}
		}
	}
}
