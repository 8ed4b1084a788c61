using System;
using LANNOLIX.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace LANNOLIX.Updater.Components
{
	/// <summary>
	/// Drives a progress bar whose fill only animates upward and drops instantly, plus an animator
	/// state for success or failure.
	/// </summary>
	public class MeterController : MonoBehaviour
	{
		[SerializeField] private string stateParameterName = "State";
		[Header("Animator")]
		[SerializeField] private Animator animator;

		[Header("Progress")]
		[SerializeField] private RectTransform sliderTransform;
		[SerializeField, Min(0.0f)] private float fillTime = 0.25f;

		[SerializeField] private LocText progressLocText;

		private float targetMeterFill;

		public MeterState State { get; private set; }
		public bool IsAnimating { get; private set; }

		private void Awake()
		{
			SetMeterFill(0.0f);
		}

		private void Update()
		{
			var animating = false;
			// anchorMax is used for the meter fill, lerp towards backing target value.
			if (sliderTransform.anchorMax.x < targetMeterFill)
			{
				// Fill grows at a fixed rate of one full bar per fillTime seconds, so with 0.25 s
				// a jump from 0.2 to 0.7 takes about 0.125 s; zero means jump straight to the
				// target.
				var fill = fillTime == 0.0f ? targetMeterFill : sliderTransform.anchorMax.x + (Time.deltaTime / fillTime);
				// Clamp fill to target value
				if (fill >= targetMeterFill)
				{
					fill = targetMeterFill;
				}
				else
				{
					animating = true;
				}

				SetMeterFill(fill);
			}
			// Stays false once the visible fill reaches the target, which UpdaterComponent waits
			// on before showing the result.
			IsAnimating = animating;
		}

		/// <summary>Sets the success/failure state indicated with the meter + icon</summary>
		public void SetState(MeterState state)
		{
			// Skipping an unchanged state avoids re-setting the animator parameter every call.
			if (state == this.State)
			{
				return;
			}

			// Unknown and InProgress both map to 0, Success to 1 and Fail to -1 on the animator
			// integer.
			var parameterValue = 0;

			switch (state)
			{
				case MeterState.Success:
					parameterValue = 1;
					break;
				case MeterState.Fail:
					parameterValue = -1;
					break;
			}

			animator.SetInteger(stateParameterName, parameterValue);
			this.State = state;
		}

		/// <summary>
		/// Sets the amount of fill in the loader based on a current percentage of fill.
		/// If the provided value has less fill than what is already visible, the fill amount is updated immediately.
		/// Otherwise, the meter will animate to the new fill amount.
		/// </summary>
		/// <param name="percentFull">percentage value [0.0f - 1.0f]</param>
		public void SetFillAmount(float percentFull)
		{
			var newTargetValue = Mathf.Clamp01(percentFull);

			// If new value is lower than the value that is currently visible, immediately update the value.
			if (targetMeterFill > newTargetValue)
			{
				targetMeterFill = newTargetValue;
				SetMeterFill(newTargetValue);
				IsAnimating = false;
			}
			// Otherwise, let the Update loop interpolate to the new value.
			else if (targetMeterFill < newTargetValue)
			{
				targetMeterFill = newTargetValue;
				IsAnimating = true;
			}
		}

		/// <summary>
		/// Sets the meter fill [0.0f - 1.0f].
		/// Updates anchorMax and resets width to 0 so our meter is always fitting the correct percentage width
		/// </summary>
		private void SetMeterFill(float t)
		{
			t = Mathf.Clamp01(t);
			sliderTransform.SetAnchorMaxX(t);
			// Width is zeroed so the anchors alone decide the bar's size; a value of 0.5 shows
			// half width and the label "50.0".
			sliderTransform.SetSizeDeltaX(0.0f);
			progressLocText.SetTextByIDFormat("status_percentage", (t * 100.0f).ToString("F1"));
		}

		public enum MeterState
		{
			Unknown = 0,
			InProgress,
			Success,
			Fail
		}
	}
}
