namespace QuaneniaSoftware.Internal;

using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using global::Avalonia.Controls;

/// <summary>
/// Identifies one drop choice in a dock guide by guide, target and optional dock side; it serves as
/// a value key.
/// </summary>
internal class DockGuideTarget
{
  private readonly Dock? dock;
  private readonly DockTarget target;

  /// <summary>
  /// Initializes a new instance of the <see cref="DockGuideTarget"/> class.
  /// </summary>
  /// <param name="dockGuide">The base dock guide.</param>
  /// <param name="target">A <see cref="DockTarget"/> that indicates the drop target.</param>
  /// <param name="dock">A <see cref="Dock"/> that indicates the dock location.</param>
  /// <exception cref="System.ArgumentNullException"><c>target</c> is <c>null</c>.</exception>
  public DockGuideTarget(DockGuideBase dockGuide, DockTarget target, Dock? dock)
  {
    this.DockGuide = dockGuide;
    this.target = target ?? throw new ArgumentNullException(nameof(target));
    this.dock = dock;
  }

  public DockGuideBase DockGuide
  {
    get;
  }

  /// <summary>
  /// Returns a value indicating whether this instance is equal to a specified object.
  /// </summary>
  /// <param name="obj">The object to compare.</param>
  /// <returns>
  /// <c>true</c> if <c>obj</c> and this instance are the same type and represent the same value; otherwise, <c>false</c>.
  /// </returns>
  public override bool Equals(object? obj)
  {
    var other = obj as DockGuideTarget;
    if (other is null)
      return false;

    // Guides and targets are compared by reference.
    if ((this.DockGuide == other.DockGuide) && this.GetTarget() == other.GetTarget())
      return this.dock.GetValueOrDefault() == other.dock.GetValueOrDefault() && this.dock.HasValue == other.dock.HasValue;

    return false;
  }

  /// <summary>
  /// Returns the hash code for this instance.
  /// </summary>
  /// <returns>
  /// A 32-bit signed integer that is the hash code for this instance.
  /// </returns>
  public override int GetHashCode()
  {
    // The guide is left out of the hash, which stays valid because equal instances always share
    // target and dock.
    var value = this.target.GetHashCode();

    if (this.dock.HasValue)
      value = HashCode.Combine(value, this.dock.GetHashCode());

    return value;
  }

  /// <summary>
  /// Gets the dock location.
  /// </summary>
  /// <returns>A <see cref="Dock"/> that indicates the dock location, if any.</returns>
  public Dock? GetDockSide() => this.dock;

  /// <summary>
  /// Gets the drop target.
  /// </summary>
  /// <returns>A <see cref="DockTarget"/> that indicates the drop target.</returns>
  public DockTarget GetTarget() => this.target;
}
