/*
 * Fades and scales controls through one FadeAnimator per control, kept in a static map keyed by
 * weak references to the controls. AnimateControl turns a hide or show flag into start and end
 * values. StartOpacityScaleAnimation builds start and end setter sets for opacity and both scale
 * axes and picks enter or exit easing. GetRunner finds or creates the control's animator and
 * prunes entries whose control has been collected. The map has no locking.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
namespace QuaneniaSoftware.Internal;
internal abstract class ControlFadeAnimator
{
    /// <summary>
    /// Keys are matched by their target control, not by WeakReference identity, so each lookup is a
    /// linear scan.
    /// </summary>
    private static readonly Dictionary<WeakReference<Control>, FadeAnimator> runners = new Dictionary<WeakReference<Control>, FadeAnimator>();

    private static FadeAnimator GetRunner(Control control)
    {
        FadeAnimator runner = null;
        HashSet<WeakReference<Control>> hashSet = null;
        foreach (KeyValuePair<WeakReference<Control>, FadeAnimator> entry in runners)
        {
            WeakReference<Control> key = entry.Key;
            if (key == null)
            {
                continue;
            }
            // The collected control's entry is noted here and removed after the loop ends; because
            // the scan breaks at a match, dead keys after it remain until a later call.
            if (!key.TryGetTarget(out var target))
            {
                if (hashSet == null)
                {
                    hashSet = new HashSet<WeakReference<Control>>();
                }
                hashSet.Add(key);
                continue;
            }
            if (control != target)
            {
                continue;
            }
            runner = entry.Value;
            break;
        }
        if (hashSet != null)
        {
            foreach (WeakReference<Control> deadKey in hashSet)
            {
                runners.Remove(deadKey);
            }
        }
        // No live entry, so a new animator is registered and later calls for the same control
        // reuse it.
        if (runner == null)
        {
            runner = new FadeAnimator();
            runners.Add(new WeakReference<Control>(control), runner);
        }
        return runner;
    }

    public static void AnimateControl(
      Control control,
      TimeSpan duration,
      bool animateOpacity,
      bool animateScale,
      bool isHiding,
      double opacity,
      double scale)
    {
        // Hiding runs from full values (1.0) to the given ones and showing runs back; hiding with
        // opacity 0 and scale 0.9 goes opacity 1→0, scale 1→0.9.
        double fromOpacity = isHiding ? 1.0 : opacity;
        double toOpacity = isHiding ? opacity : 1.0;
        double fromScale = isHiding ? 1.0 : scale;
        double toScale = isHiding ? scale : 1.0;
        StartOpacityScaleAnimation(control, duration, animateOpacity, animateScale, fromOpacity, toOpacity, fromScale, toScale);
    }

    public static void StartOpacityScaleAnimation(
      Control control,
      TimeSpan duration,
      bool animateOpacity,
      bool animateScale,
      double fromOpacity,
      double toOpacity,
      double fromScale,
      double toScale)
    {
        if (control == null)
        {
            throw new ArgumentNullException(nameof(control));
        }
        // With nothing to animate it returns before any runner is created.
        if (!animateOpacity && !animateScale)
            return;
        bool isEntering;
        // Rising opacity counts as entering; otherwise scale growth decides, so opacity 1→0 alone
        // uses exit easing and scale 0.9→1 alone uses enter easing.
        if (animateOpacity && toOpacity > fromOpacity)
            isEntering = true;
        else if (animateScale)
            isEntering = toScale > fromScale;
        else
            isEntering = false;
        // A property that isn't animated gets its current value in both sets, so it holds steady
        // while the runner drives all three.
        GetRunner(control).AnimateSetters(control, new SetterCollection<Setter>(new Setter[3]
        {
      new Setter(Visual.OpacityProperty, animateOpacity ? fromOpacity : control.Opacity),
      new Setter(ScaleTransform.ScaleXProperty, animateScale ? fromScale : control.GetValue<double>(ScaleTransform.ScaleXProperty)),
      new Setter(ScaleTransform.ScaleYProperty, animateScale ? fromScale : control.GetValue<double>(ScaleTransform.ScaleYProperty))
        }), new SetterCollection<Setter>(new Setter[3]
        {
      new Setter(Visual.OpacityProperty, animateOpacity ? toOpacity : control.Opacity),
      new Setter(ScaleTransform.ScaleXProperty, animateScale ? toScale : control.GetValue<double>(ScaleTransform.ScaleXProperty)),
      new Setter(ScaleTransform.ScaleYProperty, animateScale ? toScale : control.GetValue<double>(ScaleTransform.ScaleYProperty))
        }), new TimeSpan?(duration), isEntering ? QuaneniaSoftware.UI.Avalonia.Animation.AnimationSettings.Instance.StandardEnterEasing : QuaneniaSoftware.UI.Avalonia.Animation.AnimationSettings.Instance.StandardExitEasing, default(TimeSpan?));
    }
}
