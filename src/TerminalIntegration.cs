/*
 * Adds a third equip state to the rocket launcher variant entries in the weapon terminal.
 * TerminalIntegration scans once per second of unscaled time for the launcher window and attaches
 * one RocketVariantTerminalController to each matching VariationInfo, keeping a list for Cleanup.
 * Each controller listens to the pointer events of the status and arrow buttons and cycles its
 * status through 0, 1 and 2. Status 0 saves the weapon pref as 0, statuses 1 and 2 save 1, and
 * only status 2 turns grenade mode on. Every LateUpdate rebuilds the shown status from the pref
 * and the plugin and applies it again.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

namespace GrenadeLauncherMod
{
	internal sealed class TerminalIntegration : MonoBehaviour
	{
		private static readonly List<RocketVariantTerminalController> Controllers = new List<RocketVariantTerminalController>();
		private float nextScan;

		private void Update()
		{
			if (Time.unscaledTime < nextScan)
			{
				return;
			}

			nextScan = Time.unscaledTime + 1f;
			// Unity's overloaded null check removes controllers whose objects were destroyed.
			Controllers.RemoveAll(controller => controller == null);
			GameObject window = GameObject.Find("Rocket Launcher Window");
			if (window == null || !window.scene.IsValid())
			{
				return;
			}

			Transform root = window.transform;
			TrajectoryCalibration.CaptureStandingEyeHeight();
			Plugin.Instance?.EnsureVariantMigration();
			foreach (VariationInfo info in root.GetComponentsInChildren<VariationInfo>(true))
			{
				// Accepts names of "rock" plus exactly one character; "rock2" gives variant 2 by
				// subtracting '0'. Entries that already have a controller are skipped, so each
				// gets only one.
				if (info.weaponName == null ||
					!info.weaponName.StartsWith("rock", StringComparison.Ordinal) ||
					info.weaponName.Length != 5 ||
					info.GetComponent<RocketVariantTerminalController>() != null)
				{
					continue;
				}

				RocketVariantTerminalController controller = info.gameObject.AddComponent<RocketVariantTerminalController>();
				controller.Initialize(info, info.weaponName[4] - '0');
				Controllers.Add(controller);
			}
		}

		internal static void Cleanup()
		{
			foreach (RocketVariantTerminalController controller in Controllers)
			{
				if (controller != null)
				{
					Destroy(controller);
				}
			}

			Controllers.Clear();
		}
	}

	internal sealed class RocketVariantTerminalController : MonoBehaviour
	{
		/// <summary>
		/// Reflection handles for private VariationInfo members that the native UI uses.
		/// </summary>
		private static readonly FieldInfo EquipStatusField = AccessTools.Field(typeof(VariationInfo), "equipStatus");
		private static readonly FieldInfo GunSetterField = AccessTools.Field(typeof(VariationInfo), "gs");
		private static readonly MethodInfo SetEquipStatusTextMethod = AccessTools.Method(typeof(VariationInfo), "SetEquipStatusText");

		private readonly List<Tuple<UnityEvent, UnityAction>> listeners = new List<Tuple<UnityEvent, UnityAction>>();
		private VariationInfo variationInfo;
		private int variation;
		private int displayedStatus;

		internal void Initialize(VariationInfo info, int variant)
		{
			variationInfo = info;
			variation = variant;
			// The status button and Next step forward, and Previous steps back.
			AddPointerListener(info.transform.Find("Equipment/Equipment Status"), 1);
			AddPointerListener(info.transform.Find("Equipment/Buttons/Previous Button"), -1);
			AddPointerListener(info.transform.Find("Equipment/Buttons/Next Button"), 1);
			RefreshDisplay();
		}

		private void AddPointerListener(Transform button, int direction)
		{
			if (button == null)
			{
				return;
			}

			// The pointer component is found by type name, and its OnPressed event is read by
			// reflection.
			Component pointer = button.GetComponents<Component>().FirstOrDefault(component =>
				component != null && component.GetType().Name == "ControllerPointer");
			if (pointer == null)
			{
				return;
			}

			UnityEvent unityEvent = (UnityEvent)AccessTools.Property(pointer.GetType(), "OnPressed").GetValue(pointer);
			UnityAction listener = () => AfterNativeChange(direction);
			unityEvent.AddListener(listener);
			// Each pair is stored so OnDestroy can remove exactly the listeners this controller
			// added.
			listeners.Add(Tuple.Create(unityEvent, listener));
		}

		private void AfterNativeChange(int direction)
		{
			if (Plugin.Instance == null || variationInfo == null)
			{
				return;
			}

			// Wraps in both directions: 2 + 1 becomes 0, and 0 - 1 becomes 2.
			int next = direction > 0 ? displayedStatus + 1 : displayedStatus - 1;
			if (next > 2)
			{
				next = 0;
			}
			else if (next < 0)
			{
				next = 2;
			}

			displayedStatus = next;
			PrefsManager prefs = MonoSingleton<PrefsManager>.Instance;
			if (prefs != null)
			{
				// The pref keeps its two-value meaning: only status 0 saves 0, and statuses 1 and
				// 2 both save 1.
				prefs.SetInt("weapon.rock" + variation, next == 0 ? 0 : 1);
			}

			Plugin.Instance.SetGrenadeModeEnabled(variation, next == 2);
			GunSetter gunSetter = (GunSetter)GunSetterField.GetValue(variationInfo);
			if (gunSetter != null)
			{
				// After the pref and the grenade flag change, the weapons are reset through the
				// private gun setter.
				gunSetter.ResetWeapons(false);
			}

			ApplyDisplay(next);
		}

		/// <summary>
		/// Applied every frame, so any other write to the equip status during the frame is replaced
		/// by the derived status.
		/// </summary>
		private void LateUpdate()
		{
			if (variationInfo != null && gameObject.activeInHierarchy)
			{
				RefreshDisplay();
			}
		}

		internal void RefreshDisplay()
		{
			if (Plugin.Instance == null || variationInfo == null)
			{
				return;
			}

			PrefsManager prefs = MonoSingleton<PrefsManager>.Instance;
			int pref = prefs != null ? prefs.GetInt("weapon.rock" + variation, 1) : 1;
			// A missing pref or PrefsManager counts as 1. A positive pref becomes status 2 only if
			// grenade mode is on for this variant.
			displayedStatus = pref <= 0 ? 0 : Plugin.Instance.IsGrenadeModeEnabled(variation) ? 2 : 1;
			ApplyDisplay(displayedStatus);
		}

		private void ApplyDisplay(int status)
		{
			EquipStatusField.SetValue(variationInfo, status);
			SetEquipStatusTextMethod.Invoke(variationInfo, new object[] { status });
			// Any nonzero status shows the order buttons and shrinks the icon from 100 to 75,
			// shifted 25 to the right.
			bool armed = status != 0;
			if (variationInfo.orderButtons != null)
			{
				variationInfo.orderButtons.SetActive(armed);
			}

			if (variationInfo.icon != null)
			{
				variationInfo.icon.rectTransform.anchoredPosition = armed ? new Vector2(25f, 0f) : Vector2.zero;
				variationInfo.icon.rectTransform.sizeDelta = armed ? new Vector2(75f, 75f) : new Vector2(100f, 100f);
			}
		}

		private void OnDestroy()
		{
			foreach (Tuple<UnityEvent, UnityAction> listener in listeners)
			{
				listener.Item1.RemoveListener(listener.Item2);
			}

			listeners.Clear();
		}
	}
}
