/*
 * Shared base for helpers that mirror a BeamDisplayOverlay onto a WPF shape. The constructor sets
 * tooltip timing and pushes stroke, thickness, visibility, tooltip and rotation onto the shape,
 * and only then subscribes to the overlay's change notifications. Each notification is routed to
 * the shape's dispatcher thread and handled by UpdateStateForProperty, which subclasses extend for
 * their own properties. Dispose removes the subscription.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EvsaLix.UI.BeamDisplay
{
	abstract class BeamDisplayOverlayShapeHelper<T, TU>: IBeamDisplayOverlayShapeHelper, IDisposable
		where T : Shape
		where TU : BeamDisplayOverlay
	{
		protected BeamDisplayOverlayShapeHelper(T shape, TU overlay)
		{
			Shape = shape;
			Overlay = overlay;
			// Must be set before the thickness is first computed below, because the thickness is
			// divided by this factor. At 1, the shape's thickness equals the overlay's value.
			AdjustmentFactor = 1;

			ToolTipService.SetPlacement(shape, PlacementMode.Mouse);
			ToolTipService.SetBetweenShowDelay(shape, 1500);
			ToolTipService.SetShowDuration(shape, 7000);
			ToolTipService.SetInitialShowDelay(shape, 1000);

			// Puts the rotation pivot at the middle of the shape instead of its top-left corner.
			Shape.RenderTransformOrigin = new Point(0.5, 0.5);

			SetOverlayShapeVisibility();
			SetOverlayShapeStrokeThickness();
			SetOverlayShapeStroke();
			SetOverlayShapeToolTip();
			SetOverlayRotation();

			// The subscription comes last, so change handling never runs before the shape's
			// initial state is set.
			overlay.PropertyChanged += WhenOverlayPropertyChanges;
		}

		protected double AdjustmentFactor { get; private set; }

		public T Shape { get; }

		public TU Overlay { get; }

		Shape IBeamDisplayOverlayShapeHelper.Shape
		{
			[DebuggerStepThrough] get => Shape;
		}

		BeamDisplayOverlay IBeamDisplayOverlayShapeHelper.Overlay
		{
			[DebuggerStepThrough] get => Overlay;
		}

		public void Dispose()
		{
			Overlay.PropertyChanged -= WhenOverlayPropertyChanges;

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The shape's thickness is the overlay's thickness divided by the factor. For example, 2
		/// with a factor of 4 gives 0.5.
		/// </summary>
		public virtual void UpdateAdjustmentFactor(double factor)
		{
			AdjustmentFactor = factor;
			SetOverlayShapeStrokeThickness();
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Overlay.PropertyChanged -= WhenOverlayPropertyChanges;
			}
		}

		protected virtual void UpdateStateForProperty(string changedProperty)
		{
			switch (changedProperty)
			{
				case "StrokeColor":
					SetOverlayShapeStroke();
					break;
				case "IsVisible":
					SetOverlayShapeVisibility();
					break;
				case "StrokeThickness":
					SetOverlayShapeStrokeThickness();
					break;
				case "ToolTip":
					SetOverlayShapeToolTip();
					break;
				case "Rotation":
					SetOverlayRotation();
					break;
			}
		}

		private void SetOverlayShapeStroke()
		{
			Shape.Stroke = new SolidColorBrush { Color = Overlay.StrokeColor };
		}

		private void SetOverlayRotation()
		{
			RotateTransform? rotateTransform = null;

			if (Overlay.Rotation.HasValue)
			{
				rotateTransform = new RotateTransform(Overlay.Rotation.Value);
			}

			Shape.RenderTransform = rotateTransform;
		}

		private void SetOverlayShapeStrokeThickness()
		{
			Shape.StrokeThickness = Overlay.StrokeThickness / AdjustmentFactor;
		}

		private void SetOverlayShapeToolTip()
		{
			Shape.ToolTip = Overlay.ToolTip;
		}

		private void SetOverlayShapeVisibility()
		{
			// Hidden keeps the shape's layout space; it does not collapse it.
			Shape.Visibility = Overlay.IsVisible
				? Visibility.Visible
				: Visibility.Hidden;
		}

		private void WhenOverlayPropertyChanges(object? sender, PropertyChangedEventArgs e)
		{
			// Change events may be raised on another thread. Dispatcher.Invoke runs the update
			// synchronously on the shape's thread, and the raising thread waits until the update
			// finishes.
			if (!Shape.Dispatcher.CheckAccess())
			{
				Shape.Dispatcher.Invoke(() =>
				{
					UpdateStateForProperty(e.PropertyName);
				});
				return;
			}

			UpdateStateForProperty(e.PropertyName);
		}
	}
}
