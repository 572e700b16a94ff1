using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents options to use when cloning an object.
	/// </summary>	
	public class CloneOptions
	{	
		// Fields
		private bool useOriginalObjectWhenCloneUnavailable = true;

		/// <summary>
		/// Gets the default type to create when cloning.
		/// </summary>
		/// <value>The <see cref="Type"/>.</value>
		[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
		public Type? CloneType { get; set; }

		/// <summary>
		/// Gets whether properties implementing <see cref="ICloneable"/> directly should be ignored during cloning.
		/// </summary>
		/// <value><c>true</c> if cloneable objects should be ignored; otherwise, <c>false</c>.</value>
		public bool IgnoreCloneableObjects { get; set; }

		/// <summary>
		/// Gets or sets the instance factory.
		/// </summary>
		public Func<object?>? InstanceFactory { get; set; }

		/// <summary>
		/// Gets or sets whether to use the original object when clone creation fails.
		/// </summary>
		/// <value><c>true</c> if the original object should be used; otherwise, <c>false</c>.</value>
		public bool UseOriginalObjectWhenCloneUnavailable
		{
			// Defaults to true, so a clone that cannot be created falls back to reusing the
			// original object unless this is turned off.
			get { return useOriginalObjectWhenCloneUnavailable; }
			set { useOriginalObjectWhenCloneUnavailable = value; }
		}
	}
}
