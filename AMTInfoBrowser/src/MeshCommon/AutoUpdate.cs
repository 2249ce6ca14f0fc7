namespace MeshCommon
{
    /// <summary>
    /// The settings upgrade that the program runs at its first start. MeshCommon keeps no
    /// settings of its own, so there is nothing to carry over from an earlier version.
    /// </summary>
    public static class AutoUpdate
    {
        public static void UpdateProperties() { }
    }
}
