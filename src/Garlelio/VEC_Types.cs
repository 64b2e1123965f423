namespace Garlelio
{
	// Text modes a VEC_Control can switch to.
	public enum VEC_TextMode
	{
		c8x16,
		c8x8
	}

	// Input messages that reach Trigger_Input1 and ReadMouse: the Windows mouse messages and the
	// loss of focus.
	public enum VEC_Msg_Input
	{
		KILLFOCUS = 0x0008,
		MOUSEMOVE = 0x0200,
		LBUTTONDOWN = 0x0201,
		LBUTTONUP = 0x0202,
		LBUTTONDBLCLK = 0x0203,
		RBUTTONDOWN = 0x0204,
		RBUTTONUP = 0x0205
	}

	public enum VEC_InputType
	{
		@string
	}

	public partial class VEC_LicenseInfo
	{
		// Keeps a copy of the runtime's licence block; FreeLicense releases it.
		private unsafe void I(void* i)
		{
			if (i != null)
			{
				tlic = (TLICENSE_V4_VEC*)Module1.@new((uint)sizeof(TLICENSE_V4_VEC));
				Module1.memcpy(tlic, i, (uint)sizeof(TLICENSE_V4_VEC));
			}
		}
	}

	public partial class VEC_Control
	{
		// The window procedure that RefCtrl replaced, put back by UnrefCtrl.
		private unsafe void* ref_oldwndproc;
	}
}
