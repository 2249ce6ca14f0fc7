namespace MeshInterface
{
    /// <summary>
    /// Block types of the mesh protocol: every block is [u16 type|u16 length|body], big-endian.
    /// Types the code also writes as literals: NODEINFO 1 (the store's node block), POLICY 17,
    /// GETSTATE 21, TCPRELAY 34, CERTSIGNED 35, USERAUTH 1000, POWERBLOCK 1010 (power history).
    /// Literals with no name here: 41 hop message, 50 remote-wake query, 1006 power command.
    /// </summary>
    public enum ProtocolBlocks
    {
        NODEINFO = 1,
        NODEPUSH = 2,
        NODEID = 3,
        PING = 4,
        SYNCREQUEST = 5,
        ERRORCODE = 6,
        MESSAGE = 7,
        NODESTOSNODE = 8,
        INTELCLUSTERCMD = 9,
        CUSTOM = 10,
        SEARCH = 11,
        LOCALTARGET = 12,
        POLICY = 17,
        GETSTATE = 21,
        TCPRELAY = 34,
        CERTSIGNED = 35,
        REMOTEWAKE = 50,
        USERAUTH = 1000,
        USERMESH = 1001,
        USERMESHS = 1002,
        USERNODES = 1003,
        USERCOMMAND = 1004,
        MESHACCESSCHANGE = 1005,
        NODESTATECHANGE = 1007,
        JMESHPOWERSUMMARY = 1008,
        JMESHPOWERTIMELINE = 1009,
        POWERBLOCK = 1010,
        WIFISCAN = 1011,
    }

    /// <summary>
    /// Error codes carried as an i32 in an ERRORCODE block.
    /// </summary>
    public enum MeshErrorCodes
    {
        UNKNOWN = 0,
        BADCREDENTIALS = 1,
        NOROUTE = 2,
    }

    /// <summary>
    /// Operations of a TCPRELAY frame [u16 relayid|u16 operation|...]; 8 is the IPv4 connect.
    /// </summary>
    public enum TcpRelayOperation
    {
        CONNECT = 1,
        TRYING = 2,
        DATA = 3,
        DISCONNECT = 4,
        ERROR = 5,
    }

    // Numbered as NodeInfoBlock.MeInformation's provisioningmode and provisioningstate.
    public enum IntelAmtProvisioningMode { None = 0 }
    public enum IntelAmtProvisioningState { Pre = 0 }
}
