using System.Collections.Generic;

namespace MyTwits
{
	/// <summary>
	/// A named list type so it can be used in XAML and method signatures.
	/// </summary>
	public partial class TwitCollection
	{

	}
}
