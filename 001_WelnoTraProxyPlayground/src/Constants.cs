/*
 * Enums of condition and flag values; in the [Flags] enums, composite members are built from the
 * single-bit members.
 */
using System;

namespace WelnoTra.ProxyPlayground
{
	public enum AssertionConditionType
	{
		IS_TRUE = 0,
		IS_FALSE = 1,
		IS_NULL = 2,
		IS_NOT_NULL = 3,
	}

	[Flags]
	public enum CollectionAccessType
	{
		None = 0x0,

		Read = 0x1,

		ModifyExistingContent = 0x2,
		/// <summary>
		/// 0x6 is the ModifyExistingContent bit plus 0x4, so any test for ModifyExistingContent
		/// also matches UpdatedContent.
		/// </summary>
		UpdatedContent = 0x6
	}

	[Flags]
	public enum ImplicitUseKindFlags
	{
		Default = 7,

		Access = 1,

		Assign = 2,

		InstantiatedWithFixedConstructorSignature = 4,

		InstantiatedNoFixedConstructorSignature = 8,
	}

	[Flags]
	public enum ImplicitUseTargetFlags
	{
		Default = Itself,

		Itself = 1,

		Members = 2,

		WithMembers = Itself | Members
	}
}
