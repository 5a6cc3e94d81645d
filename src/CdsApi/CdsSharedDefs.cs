/*
 * Combinable bit flags, each a distinct power of two, controlling dialog display options.
 */
using System;

namespace DorriNo.CdsApi
{
	[Flags]
	internal enum DialogType
	{
		NO_DIALOG = 0,

		SHOW_DIALOG = 1,
		FORCE_DIALOG = 2,

		DISABLE_SERVER = 4,
		DISABLE_USER = 8,

		TRUSTED_LOGIN_OPTION = 16,

		SHOW_WARNING_ICON = 32,
		CHECK_TRUSTED = 64,
	} ;
}
