namespace SLPhotos.Controls.Util
{
    /// <summary>
    /// The initial constants for MD5
    /// </summary>
    public enum MD5InitializerConstant : uint
    {
        /// <summary>
        /// Standard MD5 starting state words for the four registers.
        /// </summary>
        A = 0x67452301,
        B = 0xEFCDAB89,
        C = 0x98BADCFE,
        D = 0x10325476
    };
}
