// Native types of the LinkProcI runtime that the code names, with only the fields it uses.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct TLICENSE_LP_INFO
{
    internal sbyte* pCompanyName;
    internal sbyte* pCustomerName;
}
