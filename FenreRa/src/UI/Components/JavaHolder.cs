/*
 * Wraps any .NET object in a Java.Lang.Object so it can pass through Java-typed APIs.
 */
namespace FenreRa.UI.Components
{
	public class JavaHolder : Java.Lang.Object
	{
		public readonly object Instance;

	    public JavaHolder(object instance)
	    {
	        Instance = instance;
	    }
	}
}
