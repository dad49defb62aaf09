/*
 * Tracks the system cursor and turns it into anchor points and animation choices for the image
 * that follows it. Each frame-side query starts in GetCursorGifKey, which classifies the current
 * cursor shape. GetCursorStateName folds that into an anchor state name, and
 * GetEffectiveCursorAnchorRuntimeSetting picks the per-state setting. The offset getters scale
 * that setting by the cursor size and DPI that UpdateCurrentCursorScale caches.
 * cursorAnchorSettingsByState is the live table that every lookup reads.
 * ApplyCursorAnchorCoordinateMode refills it from either the custom copy or the image-preset copy,
 * so one of the anchor loaders must fill the live table before
 * InitializeCursorAnchorCoordinateToggleState runs. Animation changes go through RequestGif, which
 * queues a key, or SetActiveGif, which switches at once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using System.Globalization;
using Microsoft.Win32;
namespace SimpleMousePendantLoader
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Clamps the preview image size to at least 16 and at most MaximumCursorBaseSize. Missing
        /// options or a non-positive size use CursorBaseSizeTierOrigin instead. For example, an
        /// ImageSize of 8 yields 16. The outer Max wins, so the result is never below 16, even if
        /// MaximumCursorBaseSize is smaller.
        /// </summary>
        private int DefaultCursorBaseSize
        {
            get
            {
                int imageSize = previewOptions == null ? 0 : previewOptions.ImageSize;
                return Math.Max(16, Math.Min(MaximumCursorBaseSize,
                    imageSize > 0 ? imageSize : CursorBaseSizeTierOrigin));
            }
        }
        /// <summary>
        /// Derived from the preview window title. When the title is empty or has no usable
        /// characters, SCM_FIX_CURSOR is used.
        /// </summary>
        private string CursorPackSchemeName
        {
            get
            {
                return MakeCursorOnlyPackSchemeName(
                    previewOptions == null ? string.Empty : previewOptions.WindowTitle,
                    "SCM_FIX_CURSOR");
            }
        }

        /// <summary>
        /// Keeps letters, digits, '_' and '-', turns each whitespace character into '_', and drops
        /// everything else. It then trims '_' and '-' from both ends. For example, "  My Cursor! "
        /// becomes "My_Cursor", and "--a b--" becomes "a_b". Input such as "!!!" sanitizes to
        /// nothing and returns the fallback unchanged.
        /// </summary>
        private static string MakeCursorOnlyPackSchemeName(string value, string fallback)
        {
            string raw = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
            StringBuilder safe = new StringBuilder(raw.Length);
            foreach (char ch in raw)
            {
                if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '-')
                    safe.Append(ch);
                else if (char.IsWhiteSpace(ch))
                    safe.Append('_');
            }

            string result = safe.ToString().Trim('_', '-');
            return string.IsNullOrWhiteSpace(result) ? fallback : result;
        }
        private bool IsSystemCursorHidden()
        {
            CURSORINFO info = GetCurrentCursorInfo();
            // Bit 1 of CURSORINFO.flags is the Win32 cursor-showing flag, so a cleared bit means
            // the cursor is hidden.
            return (info.flags & 1) == 0;
        }

        /// <summary>
        /// gifState is read by GetDesiredGifKey, where 1 selects gif2 and 2 selects gif3. Writing
        /// only on a change keeps repeated calls from doing anything.
        /// </summary>
        private void SetGifState(int newState)
        {
            if (gifState == newState)
                return;
            gifState = newState;
        }
        /// <summary>
        /// While a cursor snapshot is valid, the key computed earlier for that snapshot is reused.
        /// Otherwise the shape tests run in this fixed priority order and the first match wins, so
        /// a cursor that passes both the help and hand tests is reported as help. The result is
        /// always stored in _frameCursorGifKey, even when no snapshot is active.
        /// </summary>
        private string GetCursorGifKey()
        {
            if (_cursorSnapshotValid && !string.IsNullOrEmpty(_frameCursorGifKey))
                return _frameCursorGifKey;

            string state = "normal";

            if (IsHelpCursor()) state = "help";
            else if (IsHandLikeCursor()) state = "hand";
            else if (IsIBeamCursor()) state = "ibeam";
            else if (IsCrossCursor()) state = "cross";
            else if (IsWaitCursor()) state = "wait";
            else if (IsAppStartingCursor()) state = "appstarting";
            else if (IsNoCursor()) state = "no";
            else if (IsSizeNWSECursor()) state = "sizenwse";
            else if (IsSizeNESWCursor()) state = "sizenesw";
            else if (IsSizeNSCursor()) state = "sizens";
            else if (IsSizeWECursor()) state = "sizewe";
            else if (IsDragCursor()) state = "drag";
            _frameCursorGifKey = "cursor_" + state;
            return _frameCursorGifKey;
        }
        private string GetCursorStateName()
        {
            string key = GetCursorGifKey();
            // Keys without the "cursor_" prefix fall back to normal. Normalization then maps drag
            // to move, so "cursor_drag" ends up as "move".
            if (key.StartsWith("cursor_", StringComparison.Ordinal))
                key = key.Substring("cursor_".Length);
            else
                key = "normal";
            return NormalizeCursorAnchorRuntimeState(key);
        }
        /// <summary>
        /// Blank input becomes "normal" and "drag" in any case becomes "move". Every other name is
        /// returned unchanged, including its original casing.
        /// </summary>
        private string NormalizeCursorAnchorRuntimeState(string state)
        {
            if (string.IsNullOrWhiteSpace(state))
                return "normal";

            if (string.Equals(state, "drag", StringComparison.OrdinalIgnoreCase))
                return "move";

            return state;
        }
        /// <summary>
        /// Rebuilds the live table from the form-level anchor fields. Only normal is marked as
        /// custom. Every other listed state gets an inherited copy with HasCustomSetting false, so
        /// it follows normal until something overrides it.
        /// </summary>
        private void ResetCursorAnchorRuntimeSettings()
        {
            cursorAnchorSettingsByState.Clear();

            CursorAnchorRuntimeSetting normalSetting = new CursorAnchorRuntimeSetting
            {
                CursorAnchorRatioX = cursorAnchorRatioX,
                CursorAnchorRatioY = cursorAnchorRatioY,
                UseCursorAnchorRatio = useCursorAnchorRatio,
                RopeAnchorOffsetX = ropeAnchorOffsetX,
                RopeAnchorOffsetY = ropeAnchorOffsetY,
                HasCustomSetting = true,
                UsesImageOrigin = false
            };
            cursorAnchorSettingsByState["normal"] = normalSetting;

            foreach (string state in CursorAnchorStateNames)
            {
                if (!string.Equals(state, "normal", StringComparison.OrdinalIgnoreCase))
                {
                    cursorAnchorSettingsByState[state] =
                        CreateInheritedCursorAnchorRuntimeSetting(normalSetting);
                }
            }
        }
        private void InitializeCursorAnchorCoordinateToggleState()
        {
            // The current live table is saved as the custom set before the mode switch, because
            // ApplyCursorAnchorCoordinateMode(false) overwrites the live table with clones of that
            // custom set.
            CopyCursorAnchorSettings(cursorAnchorSettingsByState, customCursorAnchorSettingsByState);
            BuildCursorImagePresetAnchorRuntimeSettings();
            ApplyCursorAnchorCoordinateMode(false);
        }

        private void BuildCursorImagePresetAnchorRuntimeSettings()
        {
            cursorImagePresetAnchorSettingsByState.Clear();
            // Produces one preset entry per listed state. Names pass through normalization, so a
            // "drag" entry would be keyed as "move".
            for (int i = 0; i < CursorAnchorStateNames.Length; i++)
            {
                AddCursorImagePresetAnchorRuntimeSetting(CursorAnchorStateNames[i]);
            }
        }

        private void AddCursorImagePresetAnchorRuntimeSetting(string state)
        {
            // Every preset uses the same ratio point: 0.375 of the base width and half the base
            // height. Offsets are zero, and the point is measured from the image hotspot
            // (UsesImageOrigin), not from the fixed normal offsets.
            CursorAnchorRuntimeSetting setting = new CursorAnchorRuntimeSetting();
            setting.CursorAnchorRatioX = 0.375f;
            setting.CursorAnchorRatioY = 0.5f;
            setting.UseCursorAnchorRatio = true;
            setting.RopeAnchorOffsetX = 0f;
            setting.RopeAnchorOffsetY = 0f;
            setting.HasCustomSetting = true;
            setting.UsesImageOrigin = true;

            cursorImagePresetAnchorSettingsByState[NormalizeCursorAnchorRuntimeState(state)] = setting;
        }

        /// <summary>
        /// The target is cleared first, so a null source leaves it empty. Entries are cloned, so
        /// later edits to the target never reach the source.
        /// </summary>
        private void CopyCursorAnchorSettings(
            Dictionary<string, CursorAnchorRuntimeSetting> source,
            Dictionary<string, CursorAnchorRuntimeSetting> target)
        {
            target.Clear();
            if (source == null)
                return;

            foreach (KeyValuePair<string, CursorAnchorRuntimeSetting> item in source)
            {
                target[item.Key] = CloneCursorAnchorRuntimeSetting(item.Value);
            }
        }
        private void ApplyCursorAnchorCoordinateMode(bool usePresetCoordinates)
        {
            // Builds the preset table lazily if it was never built or was cleared.
            if (usePresetCoordinates && cursorImagePresetAnchorSettingsByState.Count == 0)
                BuildCursorImagePresetAnchorRuntimeSettings();

            useCursorImagePresetAnchorCoordinates = usePresetCoordinates;
            // The live table is replaced wholesale with clones of the chosen source. Edits that
            // exist only in the live table are not carried over by this method when the mode
            // flips.
            CopyCursorAnchorSettings(
                usePresetCoordinates ? cursorImagePresetAnchorSettingsByState : customCursorAnchorSettingsByState,
                cursorAnchorSettingsByState);
            UpdateCursorPointToggleVisual();
        }
        private void ToggleCursorAnchorCoordinateMode()
        {
            ApplyCursorAnchorCoordinateMode(!useCursorImagePresetAnchorCoordinates);
        }
        /// <summary>
        /// Missing or null entries are created on demand and stored, so later calls return the same
        /// instance. Normal is rebuilt from the form-level fields. Any other state inherits from
        /// normal through a single recursive call, which cannot recurse further because the normal
        /// branch does not recurse.
        /// </summary>
        private CursorAnchorRuntimeSetting GetCursorAnchorRuntimeSetting(string state)
        {
            state = NormalizeCursorAnchorRuntimeState(state);
            CursorAnchorRuntimeSetting setting;
            if (!cursorAnchorSettingsByState.TryGetValue(state, out setting) || setting == null)
            {
                setting = string.Equals(state, "normal", StringComparison.OrdinalIgnoreCase)
                    ? new CursorAnchorRuntimeSetting
                    {
                        CursorAnchorRatioX = cursorAnchorRatioX,
                        CursorAnchorRatioY = cursorAnchorRatioY,
                        UseCursorAnchorRatio = useCursorAnchorRatio,
                        RopeAnchorOffsetX = ropeAnchorOffsetX,
                        RopeAnchorOffsetY = ropeAnchorOffsetY,
                        HasCustomSetting = true,
                        UsesImageOrigin = false
                    }
                    : CreateInheritedCursorAnchorRuntimeSetting(
                        GetCursorAnchorRuntimeSetting("normal"));
                cursorAnchorSettingsByState[state] = setting;
            }
            return setting;
        }
        /// <summary>
        /// Normal and states marked as custom return their stored setting. Any other state gets a
        /// fresh inherited copy of the current normal on every call, so it tracks changes to normal
        /// even if its stored entry is stale.
        /// </summary>
        private CursorAnchorRuntimeSetting GetEffectiveCursorAnchorRuntimeSetting(string state)
        {
            state = NormalizeCursorAnchorRuntimeState(state);
            CursorAnchorRuntimeSetting setting = GetCursorAnchorRuntimeSetting(state);
            if (string.Equals(state, "normal", StringComparison.OrdinalIgnoreCase) || setting.HasCustomSetting)
                return setting;

            return CreateInheritedCursorAnchorRuntimeSetting(GetCursorAnchorRuntimeSetting("normal"));
        }
        private void LoadCursorAnchorRuntimeSettings(string xml)
        {
            // Resetting first means that empty XML, a parse error or a missing root all leave the
            // default table in place.
            ResetCursorAnchorRuntimeSettings();

            if (string.IsNullOrWhiteSpace(xml))
                return;

            // Any exception is swallowed. Parsed entries are only applied after the loop, so a
            // failure partway through leaves the reset defaults rather than a half-applied file.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlElement root = doc.DocumentElement;
                if (root == null)
                    return;

                bool hasOverrideAttributes = HasCursorAnchorOverrideAttributes(root);
                bool usesImageOrigin = UsesImageOriginCursorAnchorCoordinates(root);
                Dictionary<string, CursorAnchorRuntimeSetting> loadedSettings =
                    new Dictionary<string, CursorAnchorRuntimeSetting>(StringComparer.OrdinalIgnoreCase);

                // Only direct CursorAnchor children of the root are read. A later element for the
                // same state replaces an earlier one, because each element starts from the reset
                // value, not from the earlier element.
                foreach (XmlNode node in root.SelectNodes("CursorAnchor"))
                {
                    XmlElement element = node as XmlElement;
                    if (element == null)
                        continue;

                    // A missing State attribute reads as an empty string, which normalizes to
                    // "normal".
                    string state = NormalizeCursorAnchorRuntimeState(element.GetAttribute("State"));
                    if (string.IsNullOrWhiteSpace(state))
                        continue;

                    // Starts from a clone of the current value, so child nodes that are absent or
                    // unparsable keep that value.
                    CursorAnchorRuntimeSetting setting = CloneCursorAnchorRuntimeSetting(
                        GetCursorAnchorRuntimeSetting(state));

                    setting.CursorAnchorRatioX = ReadFloatNode(element, "CursorAnchorRatioX", setting.CursorAnchorRatioX);
                    setting.CursorAnchorRatioY = ReadFloatNode(element, "CursorAnchorRatioY", setting.CursorAnchorRatioY);
                    // Only the text "true" in any case enables ratio mode. Values such as "1" or
                    // "yes" disable it.
                    setting.UseCursorAnchorRatio = string.Equals(
                        ReadStringNode(element, "UseCursorAnchorRatio", setting.UseCursorAnchorRatio ? "true" : "false"),
                        "true",
                        StringComparison.OrdinalIgnoreCase);
                    setting.RopeAnchorOffsetX = ReadFloatNode(element, "RopeAnchorOffsetX", setting.RopeAnchorOffsetX);
                    setting.RopeAnchorOffsetY = ReadFloatNode(element, "RopeAnchorOffsetY", setting.RopeAnchorOffsetY);
                    // Normal is always custom. Any other state counts as custom only if at least
                    // one element in the file carries an Override attribute and this element's
                    // Override is "true". Files with no Override attributes therefore treat every
                    // non-normal state as inherited.
                    setting.HasCustomSetting = string.Equals(state, "normal", StringComparison.OrdinalIgnoreCase)
                        || (hasOverrideAttributes && string.Equals(
                            element.GetAttribute("Override"),
                            "true",
                            StringComparison.OrdinalIgnoreCase));
                    // The coordinate origin comes from a single root attribute and is applied to
                    // every loaded entry alike.
                    setting.UsesImageOrigin = usesImageOrigin;

                    loadedSettings[state] = setting;
                }

                ApplyLoadedCursorAnchorRuntimeSettings(loadedSettings, hasOverrideAttributes);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies each field into a new instance. A null input gives null.
        /// </summary>
        private CursorAnchorRuntimeSetting CloneCursorAnchorRuntimeSetting(CursorAnchorRuntimeSetting source)
        {
            if (source == null)
                return null;

            return new CursorAnchorRuntimeSetting
            {
                CursorAnchorRatioX = source.CursorAnchorRatioX,
                CursorAnchorRatioY = source.CursorAnchorRatioY,
                UseCursorAnchorRatio = source.UseCursorAnchorRatio,
                RopeAnchorOffsetX = source.RopeAnchorOffsetX,
                RopeAnchorOffsetY = source.RopeAnchorOffsetY,
                HasCustomSetting = source.HasCustomSetting,
                UsesImageOrigin = source.UsesImageOrigin
            };
        }

        /// <summary>
        /// Converts a ratio-based parent into pixel offsets measured from OffsetNormal and
        /// HangOffsetY. OffsetNormal + RopeAnchorOffsetX then equals CursorAnchorRatioX ×
        /// BaseCursorSize, and the same holds for Y. The ratios are recomputed from those offsets,
        /// so a ratio of 0.5 round-trips to 0.5 within float rounding. With ratio mode turned off,
        /// the non-ratio offset getters express the same point.
        /// </summary>
        private CursorAnchorRuntimeSetting CreateInheritedCursorAnchorRuntimeSetting(
            CursorAnchorRuntimeSetting defaultSetting)
        {
            CursorAnchorRuntimeSetting setting = CloneCursorAnchorRuntimeSetting(defaultSetting);
            if (setting == null)
                return null;

            if (defaultSetting.UseCursorAnchorRatio)
            {
                setting.UseCursorAnchorRatio = false;
                setting.RopeAnchorOffsetX = defaultSetting.CursorAnchorRatioX * BaseCursorSize - OffsetNormal;
                setting.RopeAnchorOffsetY = defaultSetting.CursorAnchorRatioY * BaseCursorSize - HangOffsetY;
                setting.CursorAnchorRatioX = (OffsetNormal + setting.RopeAnchorOffsetX) / BaseCursorSize;
                setting.CursorAnchorRatioY = (HangOffsetY + setting.RopeAnchorOffsetY) / BaseCursorSize;
            }

            // Marks the copy as inherited, so GetEffectiveCursorAnchorRuntimeSetting keeps
            // deriving it from normal.
            setting.HasCustomSetting = false;
            return setting;
        }
        /// <summary>
        /// True only for AnchorCoordinateOrigin="Image" in any case. A missing attribute reads as
        /// empty and gives false.
        /// </summary>
        private bool UsesImageOriginCursorAnchorCoordinates(XmlElement root)
        {
            if (root == null)
                return false;

            return string.Equals(
                root.GetAttribute("AnchorCoordinateOrigin"),
                "Image",
                StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// The presence of an Override attribute is what matters, not its value. A single element
        /// with Override="false" still enables per-state overrides for the whole file.
        /// </summary>
        private bool HasCursorAnchorOverrideAttributes(XmlElement root)
        {
            if (root == null)
                return false;

            foreach (XmlNode node in root.SelectNodes("CursorAnchor"))
            {
                XmlElement element = node as XmlElement;
                if (element != null && element.HasAttribute("Override"))
                    return true;
            }
            return false;
        }
        private void ApplyLoadedCursorAnchorRuntimeSettings(
            Dictionary<string, CursorAnchorRuntimeSetting> loadedSettings,
            bool hasOverrideAttributes)
        {
            // An empty load leaves the reset table untouched.
            if (loadedSettings == null || loadedSettings.Count == 0)
                return;

            CursorAnchorRuntimeSetting normalSetting;
            // When the file has no normal element, the existing live normal stays in place. Either
            // way it is forced to custom, because it is the parent the other states inherit from.
            if (!loadedSettings.TryGetValue("normal", out normalSetting) || normalSetting == null)
                normalSetting = GetCursorAnchorRuntimeSetting("normal");

            normalSetting.HasCustomSetting = true;
            cursorAnchorSettingsByState["normal"] = normalSetting;

            // Only names in CursorAnchorStateNames are applied. Loaded states outside that list
            // are ignored.
            foreach (string state in CursorAnchorStateNames)
            {
                if (string.Equals(state, "normal", StringComparison.OrdinalIgnoreCase))
                    continue;

                CursorAnchorRuntimeSetting loadedSetting;
                if (!loadedSettings.TryGetValue(state, out loadedSetting) || loadedSetting == null)
                {
                    cursorAnchorSettingsByState[state] =
                        CreateInheritedCursorAnchorRuntimeSetting(normalSetting);
                    continue;
                }

                // A loaded entry is kept only when the file uses Override attributes and this
                // entry asked for one. In every other case the state is rebuilt by inheriting from
                // normal.
                bool hasCustom = hasOverrideAttributes && loadedSetting.HasCustomSetting;
                cursorAnchorSettingsByState[state] = hasCustom
                    ? loadedSetting
                    : CreateInheritedCursorAnchorRuntimeSetting(normalSetting);
                // Reasserts the flag on whichever instance was stored, so it matches the decision
                // made above.
                cursorAnchorSettingsByState[state].HasCustomSetting = hasCustom;
            }
        }

        /// <summary>
        /// Compares the four position floats with a 0.0001 tolerance, plus the ratio flag.
        /// HasCustomSetting and UsesImageOrigin are ignored. Two nulls are equal, and one null is
        /// unequal.
        /// </summary>
        private bool AreCursorAnchorRuntimeSettingsEquivalent(
            CursorAnchorRuntimeSetting a,
            CursorAnchorRuntimeSetting b)
        {
            if (a == null || b == null)
                return a == b;

            return Math.Abs(a.CursorAnchorRatioX - b.CursorAnchorRatioX) < 0.0001f
                && Math.Abs(a.CursorAnchorRatioY - b.CursorAnchorRatioY) < 0.0001f
                && a.UseCursorAnchorRatio == b.UseCursorAnchorRatio
                && Math.Abs(a.RopeAnchorOffsetX - b.RopeAnchorOffsetX) < 0.0001f
                && Math.Abs(a.RopeAnchorOffsetY - b.RopeAnchorOffsetY) < 0.0001f;
        }

        private float GetCursorAnchorRatioXForCurrentState()
        {
            CursorAnchorRuntimeSetting setting = GetEffectiveCursorAnchorRuntimeSetting(GetCursorStateName());
            // In pixel-offset mode the form-level ratio is returned, not the ratio stored on the
            // setting.
            if (!setting.UseCursorAnchorRatio)
                return cursorAnchorRatioX;
            return setting.CursorAnchorRatioX;
        }
        private float GetCursorAnchorRatioYForCurrentState()
        {
            CursorAnchorRuntimeSetting setting = GetEffectiveCursorAnchorRuntimeSetting(GetCursorStateName());
            if (!setting.UseCursorAnchorRatio)
                return cursorAnchorRatioY;
            return setting.CursorAnchorRatioY;
        }
        /// <summary>
        /// Ratio mode gives (ratio × BaseCursorSize − origin) × scale. For example, a ratio of 0.5
        /// with scale 2 gives (BaseCursorSize/2 − origin) × 2. In offset mode, inherited non-normal
        /// states use OffsetNormal. Normal and custom states pick a per-shape offset from the raw
        /// cursor key, so "cursor_drag" is matched here before any mapping to move.
        /// </summary>
        private float GetCursorRopeOffsetXForCurrentState()
        {
            string state = GetCursorStateName();
            CursorAnchorRuntimeSetting runtimeSetting = GetCursorAnchorRuntimeSetting(state);
            CursorAnchorRuntimeSetting effectiveSetting = GetEffectiveCursorAnchorRuntimeSetting(state);
            // With image-origin coordinates the cursor hotspot, in base units, is subtracted,
            // which makes the result relative to the hotspot instead of the image corner.
            float originX = effectiveSetting.UsesImageOrigin ? GetCursorHotspotBaseX() : 0f;
            if (effectiveSetting.UseCursorAnchorRatio)
                return (effectiveSetting.CursorAnchorRatioX * BaseCursorSize - originX) * GetCursorScaleX();

            if (!string.Equals(state, "normal", StringComparison.OrdinalIgnoreCase)
                && !runtimeSetting.HasCustomSetting)
                return (OffsetNormal - originX) * GetCursorScaleX();

            string key = GetCursorGifKey();
            float scaleX = GetCursorScaleX();
            if (key == "cursor_hand") return (OffsetHand - originX) * scaleX;
            if (key == "cursor_ibeam") return (OffsetIBeam - originX) * scaleX;
            if (key == "cursor_cross") return (OffsetCross - originX) * scaleX;
            // Wait and app-starting cursors share one offset.
            if (key == "cursor_wait" || key == "cursor_appstarting") return (OffsetWait - originX) * scaleX;
            if (key == "cursor_sizens") return (OffsetSizeNS - originX) * scaleX;
            if (key == "cursor_sizewe") return (OffsetSizeWE - originX) * scaleX;
            if (key == "cursor_sizenwse") return (OffsetSizeNWSE - originX) * scaleX;
            if (key == "cursor_sizenesw") return (OffsetSizeNESW - originX) * scaleX;
            if (key == "cursor_no") return (OffsetNo - originX) * scaleX;
            if (key == "cursor_drag") return (OffsetDrag - originX) * scaleX;

            return (OffsetNormal - originX) * scaleX;
        }
        /// <summary>
        /// Unlike X, there is no per-shape table. Offset mode always hangs from HangOffsetY, minus
        /// the hotspot when image-origin coordinates are on.
        /// </summary>
        private float GetCursorRopeOffsetYForCurrentState()
        {
            CursorAnchorRuntimeSetting setting = GetEffectiveCursorAnchorRuntimeSetting(GetCursorStateName());
            float originY = setting.UsesImageOrigin ? GetCursorHotspotBaseY() : 0f;
            if (setting.UseCursorAnchorRatio)
                return (setting.CursorAnchorRatioY * BaseCursorSize - originY) * GetCursorScaleY();

            return (HangOffsetY - originY) * GetCursorScaleY();
        }
        /// <summary>
        /// Returns zero in ratio mode, because the ratio already places the point. Otherwise it
        /// returns the stored pixel offset scaled to the current cursor size.
        /// </summary>
        private float GetCursorCustomOffsetXForCurrentState()
        {
            CursorAnchorRuntimeSetting setting = GetEffectiveCursorAnchorRuntimeSetting(GetCursorStateName());
            if (setting.UseCursorAnchorRatio)
                return 0f;
            return setting.RopeAnchorOffsetX * GetCursorScaleX();
        }
        private float GetCursorCustomOffsetYForCurrentState()
        {
            CursorAnchorRuntimeSetting setting = GetEffectiveCursorAnchorRuntimeSetting(GetCursorStateName());
            if (setting.UseCursorAnchorRatio)
                return 0f;
            return setting.RopeAnchorOffsetY * GetCursorScaleY();
        }
        /// <summary>
        /// name is evaluated as an XPath relative to the element, and the first match's InnerText
        /// is returned. A missing node returns the default.
        /// </summary>
        private static string ReadStringNode(XmlElement root, string name, string defaultValue)
        {
            if (root == null)
                return defaultValue;
            XmlNode node = root.SelectSingleNode(name);
            if (node == null)
                return defaultValue;
            return node.InnerText;
        }
        private static float ReadFloatNode(XmlElement root, string name, float defaultValue)
        {
            float value;
            // The default is formatted invariantly so that a missing node parses back to the same
            // value. With NumberStyles.Any and the invariant culture, '.' is the decimal mark and
            // ',' is read as a group separator.
            if (!float.TryParse(
                ReadStringNode(root, name, defaultValue.ToString(CultureInfo.InvariantCulture)),
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out value))
                return defaultValue;
            return value;
        }
        private static int ReadIntNode(XmlElement root, string name, int defaultValue)
        {
            int value;
            // NumberStyles.Any accepts a decimal point, so "2.0" parses as 2, but "2.5" fails and
            // returns the default.
            if (!int.TryParse(
                ReadStringNode(root, name, defaultValue.ToString(CultureInfo.InvariantCulture)),
                NumberStyles.Any,
                CultureInfo.InvariantCulture,
                out value))
                return defaultValue;
            return value;
        }
        /// <summary>
        /// Each scale and hotspot getter refreshes the cache first, so callers need no ordering.
        /// Each call still queries cursor info, metrics, base size and monitor DPI before the cache
        /// check.
        /// </summary>
        private float GetCursorScaleX()
        {
            UpdateCurrentCursorScale();
            return _cursorScaleX;
        }
        private float GetCursorScaleY()
        {
            UpdateCurrentCursorScale();
            return _cursorScaleY;
        }
        private float GetCursorHotspotBaseX()
        {
            UpdateCurrentCursorScale();
            return _cursorHotspotBase.X;
        }
        private float GetCursorHotspotBaseY()
        {
            UpdateCurrentCursorScale();
            return _cursorHotspotBase.Y;
        }
        /// <summary>
        /// Recomputes scale and hotspot only when the cursor handle, cursor metrics, configured
        /// base size or bucketed DPI changed since the last pass. The six stored values act as the
        /// cache key.
        /// </summary>
        private void UpdateCurrentCursorScale()
        {
            CURSORINFO info = GetCurrentCursorInfo();
            IntPtr cursorHandle = info.hCursor;
            int metricWidth = GetSystemMetrics(SM_CXCURSOR);
            int metricHeight = GetSystemMetrics(SM_CYCURSOR);
            int configuredBaseSize = GetConfiguredCursorBaseSize();
            // A valid snapshot supplies the point used for the DPI lookup. Otherwise the live
            // cursor position is read.
            Point cursorPoint = _cursorSnapshotValid ? _cursorSnapshotPoint : Point.Empty;
            if (!_cursorSnapshotValid)
                GetCursorPos(ref cursorPoint);
            uint dpiX;
            uint dpiY;
            GetCursorMonitorDpi(cursorPoint, out dpiX, out dpiY);

            if (cursorHandle == _cursorScaleHandle
                && metricWidth == _cursorScaleMetricWidth
                && metricHeight == _cursorScaleMetricHeight
                && configuredBaseSize == _cursorScaleBaseSize
                && (int)dpiX == _cursorScaleDpiX
                && (int)dpiY == _cursorScaleDpiY)
                return;

            _cursorScaleHandle = cursorHandle;
            _cursorScaleMetricWidth = metricWidth;
            _cursorScaleMetricHeight = metricHeight;
            _cursorScaleBaseSize = configuredBaseSize;
            _cursorScaleDpiX = (int)dpiX;
            _cursorScaleDpiY = (int)dpiY;

            float configuredScaleX = GetConfiguredCursorBaseScale(configuredBaseSize, dpiX);
            float configuredScaleY = GetConfiguredCursorBaseScale(configuredBaseSize, dpiY);
            bool preferConfiguredScale = ShouldPreferConfiguredCursorBaseScale(configuredBaseSize);
            // The scale is the larger of the system cursor metric scale and the size-times-DPI
            // scale.
            _cursorScaleX = Math.Max(GetCursorMetricScale(SM_CXCURSOR), configuredScaleX);
            _cursorScaleY = Math.Max(GetCursorMetricScale(SM_CYCURSOR), configuredScaleY);
            // Defaults the hotspot to the normal anchor offsets. These values stay when the handle
            // is zero or the bitmap cannot be read.
            _cursorHotspotBase = new PointF(OffsetNormal, HangOffsetY);

            if (cursorHandle == IntPtr.Zero)
                return;

            Size bitmapSize;
            Point bitmapHotspot;
            if (!TryGetCursorBitmapInfo(cursorHandle, out bitmapSize, out bitmapHotspot))
                return;

            // Bitmap dimensions can only raise the scale, and only when no configured base size is
            // preferred.
            if (!preferConfiguredScale && bitmapSize.Width > 0)
                _cursorScaleX = Math.Max(_cursorScaleX, Math.Max(0.25f, bitmapSize.Width / BaseCursorSize));
            if (!preferConfiguredScale && bitmapSize.Height > 0)
                _cursorScaleY = Math.Max(_cursorScaleY, Math.Max(0.25f, bitmapSize.Height / BaseCursorSize));

            // Converts the hotspot into base-size units. For example, a hotspot X of 16 in a
            // 64-pixel-wide bitmap gives BaseCursorSize / 4.
            if (bitmapHotspot.X >= 0 && bitmapSize.Width > 0)
                _cursorHotspotBase.X = bitmapHotspot.X * BaseCursorSize / Math.Max(1f, bitmapSize.Width);
            if (bitmapHotspot.Y >= 0 && bitmapSize.Height > 0)
                _cursorHotspotBase.Y = bitmapHotspot.Y * BaseCursorSize / Math.Max(1f, bitmapSize.Height);
        }
        /// <summary>
        /// Reads the cursor hotspot and bitmap size through GetIconInfo. The out hotspot holds the
        /// icon hotspot even when the method returns false for lack of a size.
        /// </summary>
        private bool TryGetCursorBitmapInfo(IntPtr cursorHandle, out Size size, out Point hotspot)
        {
            size = Size.Empty;
            hotspot = new Point((int)OffsetNormal, (int)HangOffsetY);
            if (cursorHandle == IntPtr.Zero)
                return false;

            ICONINFO iconInfo;
            if (!GetIconInfo(cursorHandle, out iconInfo))
                return false;

            try
            {
                hotspot = new Point(iconInfo.xHotspot, iconInfo.yHotspot);
                BITMAP bmp;
                // The colour bitmap gives the size directly when present.
                if (iconInfo.hbmColor != IntPtr.Zero && GetObject(iconInfo.hbmColor, Marshal.SizeOf(typeof(BITMAP)), out bmp) != 0 && bmp.bmWidth > 0 && bmp.bmHeight > 0)
                {
                    size = new Size(bmp.bmWidth, bmp.bmHeight);
                    return true;
                }
                // A cursor with only a mask bitmap stacks its AND and XOR masks vertically, so the
                // height is halved. A 32×64 mask gives 32×32.
                if (iconInfo.hbmMask != IntPtr.Zero && GetObject(iconInfo.hbmMask, Marshal.SizeOf(typeof(BITMAP)), out bmp) != 0 && bmp.bmWidth > 0 && bmp.bmHeight > 0)
                {
                    size = new Size(bmp.bmWidth, Math.Max(1, bmp.bmHeight / 2));
                    return true;
                }
            }
            finally
            {
                if (iconInfo.hbmColor != IntPtr.Zero)
                    DeleteObject(iconInfo.hbmColor);
                if (iconInfo.hbmMask != IntPtr.Zero)
                    DeleteObject(iconInfo.hbmMask);
            }
            return false;
        }
        /// <summary>
        /// A size applied by the loader wins and is clamped. Otherwise the per-user CursorBaseSize
        /// registry value is used, floored at 1 but not clamped. A missing key, an unparsable value
        /// or any exception gives CursorBaseSizeTierOrigin.
        /// </summary>
        private int GetConfiguredCursorBaseSize()
        {
            if (_loaderAppliedCursorBaseSize.HasValue)
                return ClampCursorBaseSize(_loaderAppliedCursorBaseSize.Value);

            try
            {
                object value = Registry.GetValue(
                    "HKEY_CURRENT_USER\\Control Panel\\Cursors",
                    "CursorBaseSize",
                    CursorBaseSizeTierOrigin);
                if (value is int)
                    return Math.Max(1, (int)value);
                int parsed;
                if (value != null && int.TryParse(value.ToString(), out parsed))
                    return Math.Max(1, parsed);
            }
            catch
            {
            }
            return CursorBaseSizeTierOrigin;
        }
        /// <summary>
        /// Clearing the cache forces the next UpdateCurrentCursorScale call to recompute with the
        /// new size.
        /// </summary>
        private void ApplyLoaderCursorBaseSizeForAnchorScale(int cursorSize)
        {
            _loaderAppliedCursorBaseSize = ClampCursorBaseSize(cursorSize);
            InvalidateCursorScaleCache();
        }
        /// <summary>
        /// The -1 sentinels and a zero handle make the next cache comparison fail, so the next
        /// update recomputes.
        /// </summary>
        private void InvalidateCursorScaleCache()
        {
            _cursorScaleHandle = IntPtr.Zero;
            _cursorScaleMetricWidth = -1;
            _cursorScaleMetricHeight = -1;
            _cursorScaleBaseSize = -1;
            _cursorScaleDpiX = -1;
            _cursorScaleDpiY = -1;
        }
        /// <summary>
        /// Prefers the configured scale when the loader applied a size, or when the clamped
        /// registry size differs from DefaultCursorBaseSize. In either case bitmap dimensions no
        /// longer enlarge the scale.
        /// </summary>
        private bool ShouldPreferConfiguredCursorBaseScale(int configuredBaseSize)
        {
            return _loaderAppliedCursorBaseSize.HasValue
                || ClampCursorBaseSize(configuredBaseSize) != DefaultCursorBaseSize;
        }
        /// <summary>
        /// Gathers DPI from the monitor under the point, flag 2 being the Win32 nearest-monitor
        /// default. Effective monitor DPI comes first. The monitor scale factor takes priority over
        /// the registry: 150 percent gives 1.5 × DefaultDpi, and the larger value is kept. Registry
        /// LogPixels is consulted only when no scale factor was read. Exceptions from the native
        /// calls are swallowed so the later fallbacks still apply.
        /// </summary>
        private void GetCursorMonitorDpi(Point cursorPoint, out uint dpiX, out uint dpiY)
        {
            dpiX = 96u;
            dpiY = 96u;
            bool hasDpi = false;
            bool scaleFactorResolved = false;

            try
            {
                POINT point = new POINT { x = cursorPoint.X, y = cursorPoint.Y };
                IntPtr monitor = MonitorFromPoint(point, 2u);
                if (monitor != IntPtr.Zero)
                {
                    uint monitorDpiX;
                    uint monitorDpiY;
                    if (GetDpiForMonitor(monitor, 0, out monitorDpiX, out monitorDpiY) == 0
                        && monitorDpiX > 0 && monitorDpiY > 0)
                    {
                        dpiX = monitorDpiX;
                        dpiY = monitorDpiY;
                        hasDpi = true;
                    }

                    int scalePercent;
                    if (GetScaleFactorForMonitor(monitor, out scalePercent) == 0 && scalePercent > 0)
                    {
                        uint scaledDpi = (uint)Math.Max(1, (int)Math.Round(DefaultDpi * scalePercent / 100f));
                        dpiX = Math.Max(dpiX, scaledDpi);
                        dpiY = Math.Max(dpiY, scaledDpi);
                        hasDpi = true;
                        scaleFactorResolved = true;
                    }
                }
            }
            catch
            {
            }

            uint desktopDpi;
            if (!scaleFactorResolved && TryReadDesktopLogPixels(out desktopDpi))
            {
                dpiX = Math.Max(dpiX, desktopDpi);
                dpiY = Math.Max(dpiY, desktopDpi);
                hasDpi = true;
            }

            // When no source produced a DPI, the form's own Graphics DPI is used. Both branches
            // end in the same bucketing.
            if (!hasDpi)
            {
                using (Graphics graphics = CreateGraphics())
                {
                    dpiX = (uint)Math.Max(1f, graphics.DpiX);
                    dpiY = (uint)Math.Max(1f, graphics.DpiY);
                }
                ApplyWindowsCursorDpiBucket(ref dpiX, ref dpiY);
            }
            else
            {
                ApplyWindowsCursorDpiBucket(ref dpiX, ref dpiY);
            }
        }

        private void ApplyWindowsCursorDpiBucket(ref uint dpiX, ref uint dpiY)
        {
            dpiX = GetWindowsCursorDpiBucket(dpiX);
            dpiY = GetWindowsCursorDpiBucket(dpiY);
        }

        /// <summary>
        /// Converts the DPI to a scale percentage, rounds it down to a multiple of 50, and never
        /// goes below 100. For example, 1.75 × DefaultDpi is 175%, which buckets to 150%, so 1.5 ×
        /// DefaultDpi is returned. Anything at or below DefaultDpi maps to 100%.
        /// </summary>
        private uint GetWindowsCursorDpiBucket(uint dpi)
        {
            float scalePercent = Math.Max(DefaultDpi, dpi) * 100f / DefaultDpi;
            int bucketPercent = Math.Max(100, (int)Math.Floor(scalePercent / 50f) * 50);
            return (uint)Math.Max(1, (int)Math.Round(DefaultDpi * bucketPercent / 100f));
        }

        /// <summary>
        /// A DWORD LogPixels value is floored at 1. A string value must parse as a positive
        /// integer. A missing value or any exception gives false.
        /// </summary>
        private bool TryReadDesktopLogPixels(out uint dpi)
        {
            dpi = 0;
            try
            {
                object value = Registry.GetValue(
                    "HKEY_CURRENT_USER\\Control Panel\\Desktop",
                    "LogPixels",
                    null);
                if (value is int)
                {
                    dpi = (uint)Math.Max(1, (int)value);
                    return true;
                }
                int parsed;
                if (value != null && int.TryParse(value.ToString(), NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out parsed) && parsed > 0)
                {
                    dpi = (uint)parsed;
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// The scale is size × (dpi / DefaultDpi) / BaseCursorSize. For example, a size equal to
        /// BaseCursorSize at twice DefaultDpi gives 2. A non-positive size, or a result below 0.25,
        /// gives 1.
        /// </summary>
        private float GetConfiguredCursorBaseScale(int configuredBaseSize, uint dpi)
        {
            if (configuredBaseSize <= 0)
                return 1f;

            float dpiScale = Math.Max(1f, dpi) / DefaultDpi;
            float scale = configuredBaseSize * dpiScale / BaseCursorSize;
            if (scale < 0.25f)
                return 1f;
            return scale;
        }
        /// <summary>
        /// A failed or zero metric, or a scale below 0.25, gives 1.
        /// </summary>
        private float GetCursorMetricScale(int metric)
        {
            int value = GetSystemMetrics(metric);
            if (value <= 0)
                return 1f;
            float scale = value / BaseCursorSize;
            if (scale < 0.25f)
                return 1f;
            return scale;
        }
        /// <summary>
        /// Dizzy outranks the gifState animations, which outrank the cursor-shape key. A branch
        /// whose animation is not loaded falls through to the next one.
        /// </summary>
        private string GetDesiredGifKey()
        {
            if (isDizzy && _gifDizzy != null)
                return "dizzy";
            if (gifState == 1 && _gif2 != null)
                return "gif2";
            if (gifState == 2 && _gif3 != null)
                return "gif3";
            return GetCursorGifKey();
        }
        /// <summary>
        /// Switches immediately and restarts the new animation at its first frame. Empty input
        /// means cursor_normal. An unknown key falls back to cursor_normal, then gif1, and if
        /// neither exists nothing changes. Any queued request is dropped.
        /// </summary>
        private void SetActiveGif(string key)
        {
            if (string.IsNullOrEmpty(key))
                key = "cursor_normal";

            if (!_gifConfigs.ContainsKey(key))
            {
                if (_gifConfigs.ContainsKey("cursor_normal"))
                    key = "cursor_normal";
                else if (_gifConfigs.ContainsKey("gif1"))
                    key = "gif1";
                else
                    return;
            }

            _activeGifKey = key;
            _pendingGifKey = null;
            _activeGifInitialized = true;
            ResetGifToFirstFrame(_activeGifKey);
        }
        /// <summary>
        /// Unlike SetActiveGif, empty input is ignored rather than mapped to normal. The first
        /// request activates directly. Requesting the key that is already active cancels an earlier
        /// queued request. Any other key is only recorded in _pendingGifKey, and this method does
        /// not switch to it.
        /// </summary>
        private void RequestGif(string key)
        {
            if (string.IsNullOrEmpty(key))
                return;

            if (!_gifConfigs.ContainsKey(key))
            {
                if (_gifConfigs.ContainsKey("cursor_normal"))
                    key = "cursor_normal";
                else if (_gifConfigs.ContainsKey("gif1"))
                    key = "gif1";
                else
                    return;
            }

            if (!_activeGifInitialized)
            {
                SetActiveGif(key);
                return;
            }

            if (_activeGifKey == key)
            {
                _pendingGifKey = null;
                return;
            }

            _pendingGifKey = key;
        }

        public Form1()
            : this((Form1PreviewOptions)null, false)
        {
        }

        internal Form1(Form1PreviewOptions previewOptions)
            : this(previewOptions, true)
        {
        }
    }
}
