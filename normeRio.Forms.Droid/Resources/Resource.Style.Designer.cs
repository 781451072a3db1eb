#pragma warning disable 1591

namespace normeRio {
	
	
	/// <summary>
	/// Helper class that simplifies access to build-generated resource ids
	/// </summary>
	public partial class Resource {
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
