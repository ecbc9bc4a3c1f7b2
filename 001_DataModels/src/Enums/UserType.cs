namespace DataModels.Enums
{
    /// <summary>
    /// Values start at 1, so zero is not a valid user type.
    /// </summary>
    public enum UserType
    {
        STAFF = 1,
        END_USER = 2,
        PARTNER = 3,
        /// <summary>
        /// Extension user for provisioned extensions (eXtenso). Has TOTP capability.
        /// </summary>
        EXTENSION_USER = 4
    }
}
