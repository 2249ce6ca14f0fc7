/*
 * Handles the form's setup-related actions: starting host-based provisioning, adding the local
 * machine when that succeeds, switching between the two split-container panels, reading query
 * parameters from the deployment URL, and disposing components. Host-based setup works through a
 * callback: the click starts setup, and the completion handler decides whether a computer entry is
 * added.
 */
using System;
using System.Security.Principal;
using System.Collections.Specialized;
using System.Windows.Forms;

using MeshCommon;
using MeshCommon.Wizard;
using MeshInterface;
using ManageabilityStack;

namespace AMT_Info_Browser
{
	public partial class MainForm : System.Windows.Forms.Form
	{
		#region Host Based Setup

		private void localSetupButton_Click(object sender, EventArgs e)
		{
			HostBasedProvisioningPanel.PerformSetup(this, new HostBasedProvisioningPanel.OnSetupCompletedHandler(OnHBSetupCompleted), this.meshControl);
			// The setup panel is hidden once setup has been started, whatever the outcome.
			localSetupPanel.Visible = false;
		}

		private void OnHBSetupCompleted(HostBasedProvisioningPanel sender, AmtCallStatus s, string password)
		{
			// Any status other than success leaves the computer list unchanged.
			if (s == AmtCallStatus.SUCCESS)
			{
				// Connects to the local host on port 16992 as admin, using the password passed
				// back by setup.
				AmtSystem r = new AmtSystem("127.0.0.1", 16992, "admin", password, false, false);
				AddComputer(r);
			}
		}

		#endregion

		private void toggleViewButton_Click(object sender, EventArgs e)
		{
			// Exactly one panel is visible after each click, so clicking swaps which one is shown.
			if (splitContainer1.Panel2Collapsed)
			{
				splitContainer1.Panel2Collapsed = false;
				splitContainer1.Panel1Collapsed = true;
			}
			else
			{
				splitContainer1.Panel1Collapsed = false;
				splitContainer1.Panel2Collapsed = true;
			}
		}

		public static NameValueCollection GetQueryStringParameters()
		{
			// retrieve parameters from the click-once deployment URL
			NameValueCollection queryStringParameters = new NameValueCollection();
			
			// When the application is not network deployed, the result is an empty collection
			// rather than null.
			if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
			{
				string queryString = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
				queryStringParameters = System.Web.HttpUtility.ParseQueryString(queryString);
			}
			
			return queryStringParameters;
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// The base form is disposed even when disposing is false or there are no components.
			base.Dispose(disposing);
		}
	}
}
