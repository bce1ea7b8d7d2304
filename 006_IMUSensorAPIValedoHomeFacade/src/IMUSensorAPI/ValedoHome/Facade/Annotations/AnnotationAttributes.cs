namespace Belletro.IMUSensorAPI.ValedoHome.Facade.Annotations
{
    /// <summary>
    ///   Specify how symbol (class, field, method) is used.
    /// </summary>
    [System.Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default combines Access, Assign and fixed-signature instantiation, so its value is 1 | 2
        /// | 4 = 7.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        /// <summary>Only entity marked with attribute considered used</summary>
        Access = 1,
        /// <summary>Indicates implicit assignment to a member (for fields and properties)</summary>
        Assign = 2,
        /// <summary>Indicates implicit instantiation of a type with fixed constructor signature. That means any unused constructor parameters will not be reported as such.</summary>
        InstantiatedWithFixedConstructorSignature = 4,
        /// <summary>Indicates implicit instantiation of a type. All constructors of the type are considered used</summary>
        InstantiatedNoFixedConstructorSignature = 8,		
    }

    /// <summary>
    ///   Specify what is considered used implicitly when marked with <see cref="ImplicitUseKindFlags.Access"/> or <see cref="ImplicitUseKindFlags.Assign"/>
    /// </summary>
    [System.Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default equals Itself (1), so only the marked symbol counts as used and its members do
        /// not.
        /// </summary>
        Default = Itself,
        Itself = 1,
        /// <summary>Members of type marked with attribute are considered used</summary>
        Members = 2,
        /// <summary>
        /// WithMembers is 1 | 2 = 3, which covers the marked symbol and its members.
        /// </summary>
        WithMembers = Itself | Members
    }
}
