// Stand-in for a management firmware: user consent. Asking for it shows a code on the managed
// computer's screen (here: printed, and kept in Code); the console must send that code back.
using System;

namespace AmtDeviceStandIn
{
    public class UserConsentHandler
    {
        // OptInState: 0 not started, 2 code displayed, 3 code received.
        private CimInstance service;
        public string Code;
        private Random random = new Random();

        public UserConsentHandler(WsManService wsman)
        {
            service = wsman.Add("IPS_OptInService").Set("OptInRequired", 1).Set("OptInState", 0).Set("CanModifyOptInPolicy", 1);
            wsman.Add("IPS_HostBasedSetupService").Set("CurrentControlMode", 2).Set("AllowedControlModes", 1, 2);
            wsman.AddMethod("IPS_OptInService", "StartOptIn", delegate (CimInstance input, CimInstance output)
            {
                if (service["OptInState", 0] != "0") return 1;
                Code = random.Next(100000, 1000000).ToString();
                Console.WriteLine("User consent code on the screen: " + Code);
                service.Set("OptInState", 2);
                return 0;
            });
            wsman.AddMethod("IPS_OptInService", "SendOptInCode", delegate (CimInstance input, CimInstance output)
            {
                if (service["OptInState", 0] != "2" || input["OptInCode", 0] != Code) return 1;
                service.Set("OptInState", 3);
                return 0;
            });
            wsman.AddMethod("IPS_OptInService", "CancelOptIn", delegate (CimInstance input, CimInstance output) { Code = null; service.Set("OptInState", 0); return 0; });
        }
    }
}
