/*
 * Declares FunctionResultCache, an empty class with no members or state.
 */
using System.Windows.Forms;



namespace RemoteClient {
	#region local class to buffer the result of common function of MSCRM calling , such as which license etc.

	public class FunctionResultCache
	{



	}
	#endregion


}	
