/*
 * Loads the global MeshStore with one policy record, one node record, a contact address for that
 * node and two conflicting link reports about a further node, then opens DebugDumpForm and checks
 * its single text box for each of them. The class sits in the MeshStore collection, so xUnit runs
 * it apart from the other tests of that collection that share the global store, and the store is
 * disposed in finally even when an assertion fails.
 */
using System.Linq;
using System.Net;
using System.Windows.Forms;
using MeshInterface;
using Xunit;
using static AMTInfoBrowser.Tests.MeshBlockWriter;

namespace AMTInfoBrowser.Tests
{
    [Collection("MeshStore")]
    public class DebugDumpFormTests
    {
        [Fact]
        public void TheDumpListsAddressesPoliciesAndNodes()
        {
            MeshStore store = MeshStore.GetGlobalStoreCreate();
            try
            {
                PolicyInfoBlock policy = new PolicyInfoBlock();
                policy.PolicyID = Id(0x11); policy.Serial = 2; policy.Name = "Lab mesh";
                // Two records go in as one block: type 17 carries the serialized policy, and type
                // 1 the node LAB-PC built with the policy id 0x11, which the dump resolves to the
                // line Trusted : Lab mesh.
                store.AddData(Concat(Record(17, policy.Serialize()), Record(1, Node(Id(0x22), 1, Id(0x11), "LAB-PC", MeRecord(2, 2, false, "7.0")))));
                store.SetTargetContact(MeshUtils.BytesToHex(Id(0x22)), IPAddress.Parse("127.0.0.3"), null);
                // Sources 0x33 and 0x55 both report node 0x44, one as Arp and one as AgentRunning
                // with S0; the dump keeps Arp with Unknown power.
                store.SetTargetBlocks(MeshUtils.BytesToHex(Id(0x33)), new[] { new MeshComm.TargetInformation { targetnode = MeshUtils.BytesToHex(Id(0x44)), state = LinkTrak.ConnectionState.Arp } });
                store.SetTargetBlocks(MeshUtils.BytesToHex(Id(0x55)), new[] { new MeshComm.TargetInformation { targetnode = MeshUtils.BytesToHex(Id(0x44)), state = LinkTrak.ConnectionState.AgentRunning, power = LinkTrak.PowerState.S0 } });

                using (DebugDumpForm form = new DebugDumpForm())
                {
                    form.Show();
                    string text = form.Controls.OfType<TextBox>().Single().Text;
                    Assert.Contains("127.0.0.3 -> LAB-PC", text);
                    Assert.Contains("### Lab mesh\r\nPOLICY 0x" + MeshUtils.BytesToHex(Id(0x11)) + "\r\n    Serial    : 2", text);
                    Assert.Contains("*** LAB-PC\r\nNODE 0x" + MeshUtils.BytesToHex(Id(0x22)) + "\r\n    State     : AgentRunning/S0\r\n", text);
                    Assert.Contains("    Trusted   : Lab mesh\r\n", text);
                    Assert.Contains("    ME State  : Intel® AMT 7.0, SMB\r\n", text);
                    Assert.Contains("    Detected  : 127.0.0.3\r\n", text);
                    // Two sources that disagree: the state is marked low confidence.
                    Assert.Contains("NODE 0x" + MeshUtils.BytesToHex(Id(0x44)) + "\r\n    State     : Arp/Unknown (Low Confidence)\r\n", text);
                    Assert.Contains("    Out Link  : S:Arp, P:Unknown, Unknown\r\n", text);
                    Assert.NotNull(form.Icon);
                }
            }
            finally { store.Dispose(); }
        }
    }
}
