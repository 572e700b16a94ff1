using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using global::Avalonia;
using System.Collections.Generic;
using global::Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents a group of contextual tabs within a ribbon.
	/// </summary>
	public class RibbonContextualTabGroup : ContentControl, ISupportsCoerceLabel
	{
		/// <summary>
		/// Represents the key.
		/// </summary>
		public static readonly StyledProperty<string> KeyProperty;
		
		/// <summary>
		/// Represents the label.
		/// </summary>
		public static readonly StyledProperty<string?> LabelProperty;
		
		/// <summary>
		/// Represents the title.
		/// </summary>
		public static readonly StyledProperty<string?> TitleProperty;

		static RibbonContextualTabGroup()
		{
			KeyProperty = BarControlService.KeyProperty.AddOwner<RibbonContextualTabGroup>();
			LabelProperty = BarControlService.LabelProperty.AddOwner<RibbonContextualTabGroup>();
			TitleProperty = BarControlService.TitleProperty.AddOwner<RibbonContextualTabGroup>();
			
			// Groups start hidden, so their contextual tabs stay hidden until the group is
			// explicitly shown.
			IsVisibleProperty.OverrideDefaultValue<RibbonContextualTabGroup>(false);
			
			// A key change can alter which tabs belong to this group, so the ribbon rebuilds its
			// contextual groups.
			KeyProperty.Changed.AddClassHandler<RibbonContextualTabGroup>((x, e) =>
			{
				x.RibbonLayoutSettingChanged();
			});
			
			// Tabs coerce their own visibility, so showing or hiding the group makes each tab
			// re-evaluate.
			IsVisibleProperty.Changed.AddClassHandler<RibbonContextualTabGroup>((x, e) =>
			{
				x.OnIsVisibleChanged();
			});
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RibbonContextualTabGroup" /> class.
		/// </summary>
		public RibbonContextualTabGroup()
		{
			// Coerced once at construction so any coercion rule on the key applies even if it is
			// never set.
			CoerceValue(KeyProperty);
		}

		private void CoerceContextualTabsVisibility()
		{
			using var enumerator = this.GetContextualTabs().GetEnumerator();
			while (enumerator.MoveNext())
				enumerator.Current.CoerceValue(IsVisibleProperty);
		}

		private IEnumerable<RibbonTabItem> GetContextualTabs()
		{
			// Without a ribbon root there are no tabs to touch, so an unattached group does
			// nothing.
			var ribbon = this.Ribbon;
			if (ribbon == null)
				yield break;

			// Created lazily so a ribbon with no tabs allocates nothing; the set also drops
			// duplicate tabs reported by the traversal.
			HashSet<RibbonTabItem>? hashSet = null;
			BarsHelper.ExecuteOnItemsControlChildren<RibbonTabItem>(ribbon, tab => (hashSet ??= new HashSet<RibbonTabItem>()).Add(tab));
			if (hashSet == null)
				yield break;

			foreach (var tab in hashSet)
				yield return tab;
		}

		/// <summary>
		/// Gets the ribbon instance.
		/// </summary>
		/// <value>A <see cref="Ribbon" /> instance.</value>
		private Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

		private void RibbonLayoutSettingChanged()
		{
			this.Ribbon?.RequestUpdateContextualTabGroups();
		}

		private void OnIsVisibleChanged()
		{
			this.CoerceContextualTabsVisibility();
		}

		/// <summary>
		/// Gets or sets the key.
		/// </summary>
		/// <value>A <see cref="string" /> instance.</value>
		public string Key
		{
			get { return this.GetValue<string>(KeyProperty); }
			set { this.SetValue(KeyProperty, value); }
		}

		/// <summary>
		/// Gets or sets the label.
		/// </summary>
		public string? Label
		{
			get { return this.GetValue<string?>(LabelProperty); }
			set { this.SetValue(LabelProperty, value); }
		}

		/// <summary>
		/// Gets or sets the title.
		/// </summary>
		public string? Title
		{
			get { return this.GetValue<string?>(TitleProperty); }
			set { this.SetValue(TitleProperty, value); }
		}
	}
}
