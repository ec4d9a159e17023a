/*
 * Flags enum, so the two usages combine bitwise; ExtractData | ApplyData equals 0x3.
 */
namespace OverStore.Configuration
{
	using System;

	[Flags]
	public enum MapperElementUsage
	{
		None = 0x0,
		ExtractData = 0x1,
		ApplyData = 0x2,
	}
}
