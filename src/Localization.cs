/*
 * Builds one process-wide table of UI strings with case-insensitive keys, and serves localized
 * text, formatted messages and tutorial pictures to the maker, loader and credits forms.
 * Initialize picks a language from a save/language.txt file or the Windows UI culture. It then
 * layers the built-in Chinese strings, then English for every non-Chinese code, then that
 * language's own strings. Outside loader mode it creates or updates one save/lang/<code>.txt per
 * supported language, then overlays the chosen file and forces a few keys last. Every public
 * lookup calls Initialize first, so the first lookup does all the loading. Pictures come from
 * image.* entries in that file and otherwise from embedded resources.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace SimpleMousePendantLoader
{
    /// <summary>
    /// All state lives in static fields shared by every caller in the process. Nothing resets it,
    /// so the language chosen on the first lookup stays for the life of the process, and the table
    /// only changes again while files are being generated.
    /// </summary>
    internal static class Localization
    {
        /// <summary>
        /// Used in several places. It is the starting value of currentLanguage, and
        /// NormalizeLanguage returns it for blank input and for any zh tag that is not one of the
        /// Traditional forms. DetectLanguage returns it when reading the UI culture throws, and its
        /// built-in strings form the base layer every other language is laid over.
        /// </summary>
        private const string DefaultLanguage = "zh-CN";
        /// <summary>
        /// The live lookup table. Keys ignore case, so a language file line spelled "Common.Close"
        /// replaces the built-in "common.close" entry instead of adding a second one. Layers and
        /// language files only ever set entries. After the built-ins load, every key
        /// AddChineseTexts defines is therefore always present.
        /// </summary>
        private static readonly Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps an image key with its "image." prefix removed, for example TipPic1, to the raw
        /// value found in a language file. LoadExternalTexts clears it and fills it again. When
        /// several files define the same key, the last file read wins.
        /// </summary>
        private static readonly Dictionary<string, string> imageOverrides = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Runs parallel to imageOverrides and records the folder of the language file that defined
        /// each image key. LoadImageOverride uses it to resolve a relative value next to that file.
        /// GetImageSearchSaveFolders uses it to search that file's save folder first.
        /// </summary>
        private static readonly Dictionary<string, string> imageOverrideFolders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Every code NormalizeLanguage can return appears in this list. The list decides which
        /// save/lang/&lt;code&gt;.txt files are generated and topped up, and which
        /// save/lang_pic/&lt;code&gt; folders are created. A code that NormalizeLanguage returns
        /// but that is missing here would get no generated file.
        /// </summary>
        private static readonly string[] SupportedLanguages = new string[]
        {
            "zh-CN",
            "zh-TW",
            "en-US",
            "ja-JP",
            "ko-KR",
            "ru-RU",
            "es-ES",
            "es-419",
            "pt-BR",
            "de-DE",
            "fr-FR",
            "pl-PL",
            "tr-TR",
            "it-IT",
            "th-TH",
            "uk-UA",
            "id-ID",
            "vi-VN",
            "nl-NL",
            "cs-CZ",
            "hu-HU",
            "sv-SE",
            "fi-FI",
            "da-DK",
            "nb-NO",
            "ro-RO",
            "el-GR",
            "bg-BG",
            "ar-SA"
        };
        /// <summary>
        /// Resource names of the tutorial and tip pictures that can be localized. The same names
        /// serve as the image.&lt;key&gt; entries in language files and as the PNG file names
        /// exported into lang_pic folders. With _en or _ru appended they name the English and
        /// Russian embedded variants.
        /// </summary>
        private static readonly string[] LocalizedImageKeys = new string[]
        {
            "TutorialPic1",
            "TutorialPic2",
            "TutorialPic3",
            "TutorialPic4",
            "TutorialPic5",
            "TutorialPic6",
            "TipPic1",
            "TipPic2",
            "TipPic3",
            "TipPic4"
        };
        /// <summary>
        /// Holds zh-CN until Initialize runs. Initialize then replaces it with the normalized code
        /// from DetectLanguage, and it never changes again.
        /// </summary>
        private static string currentLanguage = DefaultLanguage;
        /// <summary>
        /// Set only when TryReadLanguageOverride finds a language.txt with non-blank text, and it
        /// records the save folder holding that file. If no such file exists it stays empty, and
        /// image lookups rely on the other save folders.
        /// </summary>
        private static string activeSaveFolder = "";
        /// <summary>
        /// The lang folder beside the language.txt that decided the language. When it is non-empty,
        /// LoadExternalTexts reads only the one &lt;code&gt;.txt file inside it. When it is empty,
        /// LoadExternalTexts reads the matching file from every save folder.
        /// </summary>
        private static string activeLanguageFolder = "";
        /// <summary>
        /// Set to true before any loading step runs, so a nested or repeated call to Initialize
        /// returns at once.
        /// </summary>
        private static bool initialized;
        /// <summary>
        /// True only when InitializeForLoader started initialization. It stops language files,
        /// language.txt and image folders from being written. It also limits GetSaveFolders and
        /// GetPreferredLanguageSaveFolders to the save folders beside the executable.
        /// </summary>
        private static bool loaderMode;

        /// <summary>
        /// Returns the field without calling Initialize. Before the first lookup it therefore
        /// reports zh-CN, not the detected language.
        /// </summary>
        public static string CurrentLanguage
        {
            get { return currentLanguage; }
        }

        /// <summary>
        /// Runs the whole load pipeline once per process. Every later call, including the implicit
        /// ones made by each lookup, returns at the guard below.
        /// </summary>
        public static void Initialize()
        {
            if (initialized)
            {
                return;
            }

            initialized = true;
            // Detection has to run first. Reading language.txt also sets activeSaveFolder and
            // activeLanguageFolder, and LoadExternalTexts and the image search depend on those.
            currentLanguage = DetectLanguage();
            // The built-ins go in before the external file, so the file overlays them key by key.
            // A key the file leaves out keeps its built-in value.
            LoadBuiltInTexts(currentLanguage);
            if (!loaderMode)
            {
                // Creates or updates language.txt, every save/lang/<code>.txt and the picture
                // folders. The helpers it calls save and restore the table around their work, so
                // the strings loaded just above are still in place afterwards.
                EnsureLanguageFiles();
            }
            // Overlays the chosen language file, so any key it defines replaces the built-in text.
            LoadExternalTexts(currentLanguage);
            // Runs last, so its keys always win over both the built-ins and language files. These
            // are the loop label, the tray hint, the agreement button and the cursor-pack
            // messages.
            ApplyRuntimeTextFixups(currentLanguage);
        }

        /// <summary>
        /// Only has an effect as the very first call into this class. Once Initialize has run, the
        /// guard returns here and loaderMode stays false for the rest of the process.
        /// </summary>
        public static void InitializeForLoader()
        {
            if (initialized)
            {
                return;
            }

            // Set before Initialize so that folder discovery and the skip of file generation
            // already see loader mode.
            loaderMode = true;
            Initialize();
        }

        /// <summary>
        /// The key doubles as the fallback. A missing key therefore appears on screen as its own
        /// name, for example "loader.menu.main".
        /// </summary>
        public static string Text(string key)
        {
            return Text(key, key);
        }

        /// <summary>
        /// Returns the table entry for key. A null or whitespace key, or a key that is not in the
        /// table, yields the fallback. A null fallback yields an empty string, so the result is
        /// never null.
        /// </summary>
        public static string Text(string key, string fallback)
        {
            // The first lookup anywhere triggers the full load described in Initialize.
            Initialize();
            string value;
            if (!string.IsNullOrWhiteSpace(key) && texts.TryGetValue(key, out value))
            {
                return value;
            }
            return fallback ?? "";
        }

        /// <summary>
        /// Looks up a composite format pattern and fills it with args using the current culture.
        /// For example, the English loader.cursorPackInstallSuccess pattern is "Cursor applied at
        /// {0}px.", and Format with the argument 32 returns "Cursor applied at 32px.".
        /// </summary>
        public static string Format(string key, string fallback, params object[] args)
        {
            string pattern = Text(key, fallback);
            try
            {
                // Patterns can come from editable language files. A stray brace, or a placeholder
                // index past the supplied arguments, makes string.Format throw here.
                return string.Format(CultureInfo.CurrentCulture, pattern, args);
            }
            catch
            {
                // On any formatting failure the raw pattern is returned unfilled, so the exception
                // does not reach UI code.
                return pattern;
            }
        }

        /// <summary>
        /// Returns a picture for one of the localized keys, or null. Every non-null result is a
        /// Bitmap newly built by this class, so the caller owns it and decides when to dispose it.
        /// </summary>
        public static Image GetImage(string imageKey)
        {
            Initialize();
            if (string.IsNullOrWhiteSpace(imageKey))
            {
                return null;
            }

            string overridePath;
            // An image.<key> entry from the loaded language file takes priority over the embedded
            // resources.
            if (imageOverrides.TryGetValue(imageKey, out overridePath))
            {
                // A value that names no resource and no readable file returns null here. GetImage
                // then falls back to the built-in picture instead of returning nothing.
                Image overrideImage = LoadImageOverride(imageKey, overridePath);
                if (overrideImage != null)
                {
                    return overrideImage;
                }
            }

            // Chooses the embedded resource by language. LoadDefaultLocalizedImage gives the
            // order.
            return LoadDefaultLocalizedImage(imageKey);
        }

        /// <summary>
        /// Relabels the loader's main form by control name. Names not present on the form are
        /// skipped silently, and a null form does nothing.
        /// </summary>
        public static void ApplyForm1(Form form)
        {
            Initialize();
            if (form == null)
            {
                return;
            }

            // These boxes always read the .zh keys. For translated languages AddLanguageTexts
            // writes the same localized text to both the .zh and .en keys, so the boxes still show
            // the right language.
            SetControlText(form, "textBox1", Text("loader.backgroundRun.zh", "后台运行"));
            SetControlText(form, "lblBackgroundRunHint", Text("loader.backgroundRunHint", "隐藏在任务托盘"));
            SetControlText(form, "textBox2", Text("loader.showPendant.zh", "显示挂件"));
            // Menu items are not part of Form.Controls, so SetToolStripText finds them through the
            // form's fields and through the context menus attached to its controls.
            SetToolStripText(form, "mainToolStripMenuItem", Text("loader.menu.main", "Main"));
            SetToolStripText(form, "exitToolStripMenuItem", Text("loader.menu.exit", "Exit"));
            // The title is filled only when the form has none, so a title set before this call is
            // kept.
            if (string.IsNullOrWhiteSpace(form.Text))
            {
                form.Text = Text("loader.windowTitle", "Cursor Pendant Loader");
            }
        }

        /// <summary>
        /// Relabels the maker form. Unlike ApplyForm1, it always overwrites the window title and
        /// the loop checkbox. The text boxes are replaced only while they still show a known
        /// default.
        /// </summary>
        public static void ApplyMaker(Form form)
        {
            Initialize();
            if (form == null)
            {
                return;
            }

            form.Text = Text("maker.windowTitle", "鼠标挂件制作器");
            SetControlText(form, "chkAnimationLoop", Text("maker.animationLoop", "循环动画"));
            // The trailing strings are every default this box is expected to show, including
            // several Russian forms. Only if the box holds one of them exactly is it switched to
            // the current language's maker.default.windowTitle. A pendant name typed by the user
            // stays as it is.
            SetDefaultControlText(form, "txtWindowTitle", "maker.default.windowTitle", "挂件名称",
                "挂件名称", "Pendant Name", "Пример подвески", "Примерная подвеска", "Название подвески");
            SetDefaultControlText(form, "txtDescription", "maker.default.description", "光标描述",
                "光标描述", "Cursor description");
            SetDefaultControlText(form, "txtLinkBiliText", "maker.default.authorLink", "作者主页",
                "作者主页", "Author homepage");
            SetDefaultControlText(form, "txtLinkXText", "maker.default.xLink", "X / Twitter",
                "X / Twitter");
            SetDefaultControlText(form, "txtLinkDownloadText", "maker.default.downloadLink", "下载地址",
                "下载地址", "Download URL");
        }

        /// <summary>
        /// Relabels the credits dialog, always overwriting the title, heading, body and both
        /// buttons.
        /// </summary>
        public static void ApplyProductionList(Form form)
        {
            Initialize();
            if (form == null)
            {
                return;
            }

            form.Text = Text("production.windowTitle", "制作名单");
            SetControlText(form, "lblTitle", Text("production.title", "制作人员名单"));
            // The fallback is used only when production.content is missing. That does not happen
            // after initialization, because AddChineseTexts always sets it and later layers only
            // overwrite it.
            SetControlText(form, "txtProductionList", Text("production.content", GetDefaultProductionList()));
            SetControlText(form, "btnClose", Text("common.close", "关闭"));
            SetControlText(form, "btnUserAgreement", Text("production.userAgreement", "用户协议"));
        }

        /// <summary>
        /// Shows a modal message box. The message and the caption are each resolved through Text
        /// with their own fallback.
        /// </summary>
        public static DialogResult ShowMessage(IWin32Window owner, string messageKey, string fallbackMessage,
            string titleKey, string fallbackTitle, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, Text(messageKey, fallbackMessage), Text(titleKey, fallbackTitle), buttons, icon);
        }

        /// <summary>
        /// Variant with no caption, where only the message is localized.
        /// </summary>
        public static DialogResult ShowMessage(string messageKey, string fallbackMessage)
        {
            return MessageBox.Show(Text(messageKey, fallbackMessage));
        }

        /// <summary>
        /// Passes the message through untouched, for text the caller has already localized or
        /// assembled, such as the output of AppendDetail or Format.
        /// </summary>
        public static DialogResult ShowMessage(string message)
        {
            return MessageBox.Show(message);
        }

        /// <summary>
        /// Returns the localized message with an optional detail on the next line. With the English
        /// maker.error.previewFailed and the detail "file not found", it returns "Preview failed:",
        /// a newline, then "file not found". A null or empty detail returns just "Preview failed:".
        /// </summary>
        public static string AppendDetail(string key, string fallback, string detail)
        {
            string message = Text(key, fallback);
            if (string.IsNullOrEmpty(detail))
            {
                return message;
            }
            return message + Environment.NewLine + detail;
        }

        /// <summary>
        /// A non-blank language.txt wins over the Windows UI language. Both values go through
        /// NormalizeLanguage, so the result is always one of SupportedLanguages.
        /// </summary>
        private static string DetectLanguage()
        {
            string overrideLanguage = ReadLanguageOverride();
            if (!string.IsNullOrWhiteSpace(overrideLanguage))
            {
                return NormalizeLanguage(overrideLanguage);
            }

            // CurrentUICulture.Name is empty for the invariant culture, and NormalizeLanguage
            // turns an empty name into zh-CN.
            try
            {
                return NormalizeLanguage(CultureInfo.CurrentUICulture.Name);
            }
            catch
            {
                return DefaultLanguage;
            }
        }

        /// <summary>
        /// Wraps the folder search so that any file-system exception ends it with an empty result.
        /// DetectLanguage treats an empty result as no override.
        /// </summary>
        private static string ReadLanguageOverride()
        {
            try
            {
                string[] folders = GetPreferredLanguageSaveFolders();
                string resolvedLanguage;
                if (TryReadLanguageOverride(folders, out resolvedLanguage))
                {
                    return resolvedLanguage;
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Checks each save folder in order and stops at the first one whose language file holds
        /// non-blank text. Besides returning the raw code, it records that folder in
        /// activeSaveFolder and activeLanguageFolder. Those two fields later restrict text loading
        /// to that folder's lang directory and put it early in the image search.
        /// </summary>
        private static bool TryReadLanguageOverride(string[] folders, out string language)
        {
            language = "";
            if (folders == null || folders.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < folders.Length; i++)
            {
                string saveFolder = folders[i];
                // save/language.txt is the current location. save/lang/language.txt is read only
                // when the current file is absent.
                string languagePath = Path.Combine(saveFolder, "language.txt");
                string legacyPath = Path.Combine(saveFolder, "lang", "language.txt");
                // Copies an older save/lang/language.txt to the current location without
                // overwriting anything. A failed copy is ignored and the older file is then read
                // directly. This method does not check loaderMode, so the copy happens in loader
                // mode too.
                if (!File.Exists(languagePath) && File.Exists(legacyPath))
                {
                    try
                    {
                        Directory.CreateDirectory(saveFolder);
                        File.Copy(legacyPath, languagePath, false);
                    }
                    catch
                    {
                    }
                }

                // Prefers the current file, and falls back to the older one only when the current
                // file still does not exist, for example after a failed copy.
                string path = File.Exists(languagePath) ? languagePath : legacyPath;
                if (File.Exists(path))
                {
                    // CleanLanguageName removes surrounding whitespace and a leading byte-order
                    // mark. A file holding "en-US" followed by a line break therefore yields
                    // "en-US".
                    string languageText = CleanLanguageName(File.ReadAllText(path, Encoding.UTF8));
                    // A file with only whitespace does not count, and the search moves on to the
                    // next folder.
                    if (!string.IsNullOrWhiteSpace(languageText))
                    {
                        activeSaveFolder = saveFolder;
                        activeLanguageFolder = Path.Combine(saveFolder, "lang");
                        // The code is returned as written in the file. DetectLanguage normalizes
                        // it afterwards.
                        language = languageText;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Maps any language tag to one of SupportedLanguages. It ignores case and turns
        /// underscores into hyphens, and then mostly the first two letters decide. Anything
        /// unrecognized becomes en-US. For example, "pt_PT" becomes "pt-pt" and maps to pt-BR, and
        /// "he-IL" maps to en-US.
        /// </summary>
        private static string NormalizeLanguage(string language)
        {
            if (string.IsNullOrWhiteSpace(language))
            {
                return DefaultLanguage;
            }

            language = CleanLanguageName(language);
            string normalized = language.ToLowerInvariant().Replace('_', '-');
            // The Traditional Chinese forms are tested before the generic zh prefix, which would
            // otherwise send them to zh-CN. Only these four exact strings match, so a longer tag
            // such as zh-Hant-TW goes on to the zh rule below.
            if (normalized == "zh-tw" || normalized == "zh-hk" || normalized == "zh-mo" || normalized == "zh-hant")
            {
                return "zh-TW";
            }
            if (normalized.StartsWith("zh", StringComparison.OrdinalIgnoreCase))
            {
                return DefaultLanguage;
            }
            if (normalized.StartsWith("en", StringComparison.OrdinalIgnoreCase))
            {
                return "en-US";
            }
            if (normalized.StartsWith("ja", StringComparison.OrdinalIgnoreCase))
            {
                return "ja-JP";
            }
            if (normalized.StartsWith("ko", StringComparison.OrdinalIgnoreCase))
            {
                return "ko-KR";
            }
            if (normalized.StartsWith("ru", StringComparison.OrdinalIgnoreCase))
            {
                return "ru-RU";
            }
            // Latin American Spanish is detected by looking for any of six substrings anywhere in
            // the tag. "es-MX" becomes "es-mx", which contains "mx" and maps to es-419. "es-ES"
            // contains none of the six and maps to es-ES.
            if (normalized.StartsWith("es", StringComparison.OrdinalIgnoreCase))
            {
                return normalized.Contains("419") || normalized.Contains("mx") || normalized.Contains("ar")
                    || normalized.Contains("cl") || normalized.Contains("co") || normalized.Contains("pe")
                        ? "es-419"
                        : "es-ES";
            }
            // Every Portuguese tag, including pt-PT, maps to pt-BR.
            if (normalized.StartsWith("pt", StringComparison.OrdinalIgnoreCase))
            {
                return "pt-BR";
            }
            if (normalized.StartsWith("de", StringComparison.OrdinalIgnoreCase))
            {
                return "de-DE";
            }
            if (normalized.StartsWith("fr", StringComparison.OrdinalIgnoreCase))
            {
                return "fr-FR";
            }
            if (normalized.StartsWith("pl", StringComparison.OrdinalIgnoreCase))
            {
                return "pl-PL";
            }
            if (normalized.StartsWith("tr", StringComparison.OrdinalIgnoreCase))
            {
                return "tr-TR";
            }
            if (normalized.StartsWith("it", StringComparison.OrdinalIgnoreCase))
            {
                return "it-IT";
            }
            if (normalized.StartsWith("th", StringComparison.OrdinalIgnoreCase))
            {
                return "th-TH";
            }
            if (normalized.StartsWith("uk", StringComparison.OrdinalIgnoreCase))
            {
                return "uk-UA";
            }
            if (normalized.StartsWith("id", StringComparison.OrdinalIgnoreCase))
            {
                return "id-ID";
            }
            if (normalized.StartsWith("vi", StringComparison.OrdinalIgnoreCase))
            {
                return "vi-VN";
            }
            if (normalized.StartsWith("nl", StringComparison.OrdinalIgnoreCase))
            {
                return "nl-NL";
            }
            if (normalized.StartsWith("cs", StringComparison.OrdinalIgnoreCase))
            {
                return "cs-CZ";
            }
            if (normalized.StartsWith("hu", StringComparison.OrdinalIgnoreCase))
            {
                return "hu-HU";
            }
            if (normalized.StartsWith("sv", StringComparison.OrdinalIgnoreCase))
            {
                return "sv-SE";
            }
            if (normalized.StartsWith("fi", StringComparison.OrdinalIgnoreCase))
            {
                return "fi-FI";
            }
            if (normalized.StartsWith("da", StringComparison.OrdinalIgnoreCase))
            {
                return "da-DK";
            }
            // Both the nb and no prefixes map to Norwegian Bokmål. Other Norwegian tags fall
            // through to English.
            if (normalized.StartsWith("nb", StringComparison.OrdinalIgnoreCase) || normalized.StartsWith("no", StringComparison.OrdinalIgnoreCase))
            {
                return "nb-NO";
            }
            if (normalized.StartsWith("ro", StringComparison.OrdinalIgnoreCase))
            {
                return "ro-RO";
            }
            if (normalized.StartsWith("el", StringComparison.OrdinalIgnoreCase))
            {
                return "el-GR";
            }
            if (normalized.StartsWith("bg", StringComparison.OrdinalIgnoreCase))
            {
                return "bg-BG";
            }
            // Arabic is tested last. A tag like "es-ar" never reaches this test, because the
            // Spanish branch above has already returned.
            if (normalized.StartsWith("ar", StringComparison.OrdinalIgnoreCase))
            {
                return "ar-SA";
            }

            // Unlisted languages default to English, not to the Chinese DefaultLanguage used for
            // blank input.
            return "en-US";
        }

        /// <summary>
        /// Rebuilds the table in three layers: the Chinese base that defines every key, the English
        /// overlay for every non-zh code, and then the language's own strings. A key the last layer
        /// does not set keeps its English text, or its Chinese text for zh codes.
        /// CreateDefaultTextsForLanguage repeats these same three steps to produce file defaults.
        /// </summary>
        private static void LoadBuiltInTexts(string language)
        {
            texts.Clear();
            AddChineseTexts();
            if (IsEnglishLikeLanguage(language))
            {
                AddEnglishTexts();
            }
            AddLocalizedTexts(language);
        }

        /// <summary>
        /// Defines the complete built-in key set, and every other layer only overwrites these keys.
        /// A key added only here shows its Chinese text in every language whose later layers do not
        /// set it.
        /// </summary>
        private static void AddChineseTexts()
        {
            texts["common.close"] = "关闭";
            texts["common.error"] = "错误";
            texts["common.warning"] = "提示";
            texts["common.imageFileFilter"] = "图片文件 (*.png;*.gif)|*.png;*.gif";
            texts["common.iconFileFilter"] = "图标文件 (*.ico;*.png)|*.ico;*.png";
            texts["common.cursorImageFileFilter"] = "光标或图片文件 (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif";
            texts["common.picIconFileFilter"] = "图片文件 (*.ico;*.png;*.gif)|*.ico;*.png;*.gif";
            texts["common.zipFileFilter"] = "压缩包 (*.zip)|*.zip";

            texts["maker.windowTitle"] = "鼠标挂件制作器";
            texts["maker.animationLoop"] = "循环动画";
            texts["maker.default.windowTitle"] = "挂件名称";
            texts["maker.default.description"] = "光标描述";
            texts["maker.default.authorLink"] = "作者主页";
            texts["maker.default.xLink"] = "X / Twitter";
            texts["maker.default.downloadLink"] = "下载地址";
            // The export file name is the same in every language. AddLanguageTexts hard-codes the
            // same value.
            texts["maker.default.emptyExportName"] = "CPLoader.exe";
            texts["maker.default.emptyWindowTitle"] = "xxx挂件";
            // This value starts and ends with line breaks. Language files store them as \r\n
            // escapes through EncodeValue.
            texts["maker.default.emptyDescription"] = "\r\n挂件介绍...\r\n\r\n";
            texts["maker.default.emptyLink1"] = "链接1";
            texts["maker.default.emptyLink2"] = "链接2";
            texts["maker.default.emptyLink3"] = "链接3";
            texts["maker.slot.iconHint"] = "拖入 ICO / PNG";
            texts["maker.slot.imageHint"] = "拖入 GIF / PNG";
            texts["maker.dialog.selectCursorPack"] = "选择光标压缩包";
            // {0} is filled by callers through Format. Every translation of this key keeps the
            // placeholder.
            texts["maker.dialog.selectSlotImage"] = "选择 {0} 图片";
            texts["maker.dialog.selectRopeTexture"] = "选择每节绳子贴图";
            texts["maker.tooltip.preview"] = "显示预览";
            texts["maker.tooltip.openOutput"] = "打开输出文件夹";
            texts["maker.tooltip.deleteMode"] = "删除模式";
            texts["maker.tooltip.moreCursors"] = "其他光标样式";
            texts["maker.tooltip.importZip"] = "导入光标包";
            texts["maker.tooltip.links"] = "输入链接";
            texts["maker.tooltip.productionList"] = "名单协议与教程";
            texts["maker.tooltip.savePreset"] = "保存预设";
            texts["maker.error.zipOnly"] = "这里只能导入 ZIP 压缩包。";
            texts["maker.error.cursorPackReadFailed"] = "光标压缩包读取失败。";
            texts["maker.error.cursorPackEmpty"] = "压缩包里没有找到可导入的 .cur / .ani 光标文件。";
            texts["maker.error.iconSlotOnly"] = "{0} 区域只能拖入 ICO 或 PNG 文件。";
            texts["maker.error.cursorSlotOnly"] = "普通光标区域只能拖入 GIF、PNG、CUR 或 ANI 文件。";
            texts["maker.error.picIconSlotOnly"] = "PicIcon 区域只能拖入 ICO、PNG 或 GIF 文件。";
            texts["maker.error.ropeTextureOnly"] = "绳子贴图只能拖入 PNG 或 GIF 文件。";
            texts["maker.error.imageOnly"] = "只能拖入 GIF 或 PNG 文件。";
            texts["maker.error.imageLoadFailed"] = "图片加载失败，请检查文件是否损坏。";
            texts["maker.error.cursorReferenceLoadFailed"] = "光标参考图加载失败，无法切换到这个 .cur / .ani 文件。";
            texts["maker.error.cursorReferenceLoadTitle"] = "导入光标参考图失败";
            texts["maker.error.presetLoadFailed"] = "读取预设失败：";
            texts["maker.error.previewFailed"] = "预览失败：";
            texts["maker.error.previewTitle"] = "预览错误";

            texts["loader.windowTitle"] = "光标挂件加载器";
            // Only here and in AddEnglishTexts do the .zh and .en keys hold different texts.
            // AddLanguageTexts writes one value to both.
            texts["loader.backgroundRun.zh"] = "后台运行";
            texts["loader.backgroundRun.en"] = "run in the background";
            texts["loader.backgroundRunHint"] = "隐藏在任务托盘";
            texts["loader.showPendant.zh"] = "显示挂件";
            texts["loader.showPendant.en"] = "Show Pendant";
            texts["loader.menu.main"] = "Main";
            texts["loader.menu.exit"] = "Exit";
            texts["loader.runtimeErrorTitle"] = "运行错误";
            texts["loader.startupErrorTitle"] = "启动错误";
            // Two placeholders filled through Format. A translation may leave one out, but a
            // placeholder index beyond the supplied arguments makes Format return the raw pattern.
            texts["loader.runtimeError"] = "挂件加载器运行时出错，已写入日志：\n{0}\n\n{1}";
            texts["loader.startupError"] = "挂件加载器启动失败，已写入日志：\n{0}\n\n{1}";
            texts["loader.tooltip.disableMiddleClick"] = "禁用中键";
            texts["loader.tooltip.obsMode"] = "切换到全屏模式";
            texts["loader.tooltip.windowMode"] = "切换为窗口模式";
            texts["loader.tooltip.fullscreenMode"] = "切换到全屏模式";
            texts["loader.tooltip.switchCursor"] = "切换光标";
            texts["loader.tooltip.enableCursorAutoRepair"] = "启用登录时软件光标（修复光标发淡）";
            texts["loader.tooltip.removeCursorAutoRepair"] = "关闭登录时软件光标";
            texts["loader.cursorAutoRepairEnabledHint"] = "已启用软件光标：光标不再发淡，登录后自动应用。";
            texts["loader.cursorAutoRepairDisabledHint"] = "已关闭软件光标：已恢复为系统原来的光标设置。";
            texts["loader.cursorAutoRepairApplyFailed"] = "切换软件光标失败{0}";
            texts["loader.cursorAutoRepairStartupBlocked"] = "软件光标已生效，但没能写入开机启动项（可能被安全软件拦截），重启后需要再点一次。";
            texts["loader.tooltip.anchorPreset"] = "切换通用挂点";

            texts["production.windowTitle"] = "制作名单";
            texts["production.title"] = "制作人员名单";
            // Taken from GetDefaultProductionList, so the dialog's fallback in ApplyProductionList
            // and this entry use one Chinese source.
            texts["production.content"] = GetDefaultProductionList();
            texts["production.userAgreement"] = "用户协议";
            texts["production.tutorialReset"] = "教程提示已重置。";
            texts["production.tooltip.resetTutorial"] = "重置教程";
        }

        /// <summary>
        /// Overwrites every key AddChineseTexts sets. After this layer, a non-zh table contains no
        /// Chinese text.
        /// </summary>
        private static void AddEnglishTexts()
        {
            texts["common.close"] = "Close";
            texts["common.error"] = "Error";
            texts["common.warning"] = "Notice";
            texts["common.imageFileFilter"] = "Image files (*.png;*.gif)|*.png;*.gif";
            texts["common.iconFileFilter"] = "Icon files (*.ico;*.png)|*.ico;*.png";
            texts["common.cursorImageFileFilter"] = "Cursor or image files (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif";
            texts["common.picIconFileFilter"] = "Image files (*.ico;*.png;*.gif)|*.ico;*.png;*.gif";
            texts["common.zipFileFilter"] = "Zip archives (*.zip)|*.zip";

            texts["maker.windowTitle"] = "Cursor Pendant Maker";
            texts["maker.animationLoop"] = "Loop animation";
            texts["maker.default.windowTitle"] = "Pendant Name";
            texts["maker.default.description"] = "Cursor description";
            texts["maker.default.authorLink"] = "Author homepage";
            texts["maker.default.xLink"] = "X / Twitter";
            texts["maker.default.downloadLink"] = "Download URL";
            texts["maker.default.emptyExportName"] = "CPLoader.exe";
            texts["maker.default.emptyWindowTitle"] = "Example Pendant";
            texts["maker.default.emptyDescription"] = "\r\nPendant description...\r\n\r\n";
            texts["maker.default.emptyLink1"] = "Link 1";
            texts["maker.default.emptyLink2"] = "Link 2";
            texts["maker.default.emptyLink3"] = "Link 3";
            texts["maker.slot.iconHint"] = "Drop ICO / PNG";
            texts["maker.slot.imageHint"] = "Drop GIF / PNG";
            texts["maker.dialog.selectCursorPack"] = "Select cursor pack";
            texts["maker.dialog.selectSlotImage"] = "Select {0} image";
            texts["maker.dialog.selectRopeTexture"] = "Select rope segment texture";
            texts["maker.tooltip.preview"] = "Show preview";
            texts["maker.tooltip.openOutput"] = "Open output folder";
            texts["maker.tooltip.deleteMode"] = "Delete mode";
            texts["maker.tooltip.moreCursors"] = "More cursor styles";
            texts["maker.tooltip.importZip"] = "Import cursor pack";
            texts["maker.tooltip.links"] = "Edit links";
            texts["maker.tooltip.productionList"] = "Credits, agreement, and tutorials";
            texts["maker.tooltip.savePreset"] = "Save preset";
            texts["maker.error.zipOnly"] = "Only ZIP archives can be imported here.";
            texts["maker.error.cursorPackReadFailed"] = "Failed to read cursor pack.";
            texts["maker.error.cursorPackEmpty"] = "No importable .cur / .ani cursor files were found in the archive.";
            texts["maker.error.iconSlotOnly"] = "{0} only accepts ICO or PNG files.";
            texts["maker.error.cursorSlotOnly"] = "Cursor slots only accept GIF, PNG, CUR, or ANI files.";
            texts["maker.error.picIconSlotOnly"] = "PicIcon only accepts ICO, PNG, or GIF files.";
            texts["maker.error.ropeTextureOnly"] = "Rope texture only accepts PNG or GIF files.";
            texts["maker.error.imageOnly"] = "Only GIF or PNG files can be imported.";
            texts["maker.error.imageLoadFailed"] = "Image loading failed. Please check whether the file is damaged.";
            texts["maker.error.cursorReferenceLoadFailed"] = "Cursor reference image loading failed. This .cur / .ani file cannot be used.";
            texts["maker.error.cursorReferenceLoadTitle"] = "Cursor Reference Import Failed";
            texts["maker.error.presetLoadFailed"] = "Failed to load preset:";
            texts["maker.error.previewFailed"] = "Preview failed:";
            texts["maker.error.previewTitle"] = "Preview Error";

            texts["loader.windowTitle"] = "Cursor Pendant Loader";
            // The two keys differ only in capitalization. ApplyForm1 reads only the .zh one.
            texts["loader.backgroundRun.zh"] = "Run in background";
            texts["loader.backgroundRun.en"] = "run in the background";
            texts["loader.backgroundRunHint"] = "Hidden in the system tray";
            texts["loader.showPendant.zh"] = "Show pendant";
            texts["loader.showPendant.en"] = "Show Pendant";
            texts["loader.menu.main"] = "Main";
            texts["loader.menu.exit"] = "Exit";
            texts["loader.runtimeErrorTitle"] = "Runtime Error";
            texts["loader.startupErrorTitle"] = "Startup Error";
            texts["loader.runtimeError"] = "The pendant loader encountered an error and wrote a log:\n{0}\n\n{1}";
            texts["loader.startupError"] = "The pendant loader failed to start and wrote a log:\n{0}\n\n{1}";
            texts["loader.tooltip.disableMiddleClick"] = "Disable middle click";
            texts["loader.tooltip.obsMode"] = "Switch to fullscreen mode";
            texts["loader.tooltip.windowMode"] = "Switch to window mode";
            texts["loader.tooltip.fullscreenMode"] = "Switch to fullscreen mode";
            texts["loader.tooltip.switchCursor"] = "Switch cursor";
            texts["loader.tooltip.enableCursorAutoRepair"] = "Enable software cursor at sign-in (fixes faded cursor)";
            texts["loader.tooltip.removeCursorAutoRepair"] = "Disable software cursor at sign-in";
            texts["loader.cursorAutoRepairEnabledHint"] = "Software cursor enabled: the cursor no longer looks faded, and it is applied again at sign-in.";
            texts["loader.cursorAutoRepairDisabledHint"] = "Software cursor disabled: the previous cursor setting was restored.";
            texts["loader.cursorAutoRepairApplyFailed"] = "Could not switch the software cursor{0}";
            texts["loader.cursorAutoRepairStartupBlocked"] = "Software cursor is active, but the sign-in entry could not be written (possibly blocked by security software). Click again after restarting.";
            texts["loader.tooltip.anchorPreset"] = "Switch common anchor";

            texts["production.windowTitle"] = "Credits";
            texts["production.title"] = "Credits";
            texts["production.userAgreement"] = "Agreement";
            texts["production.tutorialReset"] = "Tutorial hints have been reset.";
            texts["production.tooltip.resetTutorial"] = "Reset tutorial";
            // Written as one literal here. In the translated layers, AddLanguageTexts assembles
            // the same text from separate lines plus a shared tail.
            texts["production.content"] = "Credits\r\n\r\nPlanning: BrineVan\r\nProgramming: BrineVan\r\nArt: BrineVan\r\nTesting: dorralor\r\nSpecial Thanks:\r\nMoon Pixel Community https://moonpx.art/\r\n\r\n\r\n\r\nFont: Fusion Pixel Font\r\nAuthor: TakWolf\r\nLicense: OFL-1.1\r\nhttps://github.com/TakWolf/fusion-pixel-font/blob/master/LICENSE-OFL";
        }

        /// <summary>
        /// The Chinese credits text, used by AddChineseTexts and as the credits dialog fallback.
        /// </summary>
        private static string GetDefaultProductionList()
        {
            return "制作人员名单\r\n\r\n策划：青柚\r\n程序：青柚\r\n美术：青柚\r\n测试：dorralor\r\n特别感谢：\r\n月球像素社区 https://moonpx.art/\r\n\r\n\r\n\r\n字体：缝合像素字体 / Fusion Pixel Font\r\n作者：TakWolf\r\n使用许可证：OFL-1.1\r\nhttps://github.com/TakWolf/fusion-pixel-font/blob/master/LICENSE-OFL";
        }

        /// <summary>
        /// Applies the per-language layer. Codes with their own case call AddLanguageTexts
        /// directly, and every other code, en-US included, goes through the default branch. After
        /// the switch, the loop label and all tooltips are always replaced, so those keys never
        /// keep what the per-language call wrote.
        /// </summary>
        private static void AddLocalizedTexts(string language)
        {
            if (string.IsNullOrWhiteSpace(language))
            {
                return;
            }

            // The switch compares codes exactly and with case. Callers pass codes that
            // NormalizeLanguage produced or that come from SupportedLanguages, so the forms always
            // match.
            switch (language)
            {
                // Applies the Chinese base again. LoadBuiltInTexts has already added it, so the
                // table ends up with the same values.
                case DefaultLanguage:
                    AddChineseTexts();
                    break;
                case "zh-TW":
                    // The arguments are positional in AddLanguageTexts' parameter order. Every
                    // parameter is a string, so a value moved by one place would silently land
                    // under the neighbouring key.
                    AddLanguageTexts(
                        "關閉", "錯誤", "提示",
                        "圖片檔案 (*.png;*.gif)|*.png;*.gif",
                        "圖示檔案 (*.ico;*.png)|*.ico;*.png",
                        "游標或圖片檔案 (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                        "圖片檔案 (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                        "壓縮檔 (*.zip)|*.zip",
                        "游標掛件製作器", "掛點物理", "掛件名稱", "游標描述", "作者首頁", "下載地址",
                        "範例掛件", "\r\n掛件介紹...\r\n\r\n", "連結1", "連結2", "連結3",
                        "拖入 ICO / PNG", "拖入 GIF / PNG", "選擇游標壓縮檔", "選擇 {0} 圖片", "選擇每節繩子貼圖",
                        "這裡只能匯入 ZIP 壓縮檔。", "游標壓縮檔讀取失敗。", "壓縮檔中沒有找到可匯入的 .cur / .ani 游標檔。",
                        "{0} 區域只能拖入 ICO 或 PNG 檔案。", "游標區域只能拖入 GIF、PNG、CUR 或 ANI 檔案。",
                        "PicIcon 區域只能拖入 ICO、PNG 或 GIF 檔案。", "繩子貼圖只能拖入 PNG 或 GIF 檔案。",
                        "只能拖入 GIF 或 PNG 檔案。", "圖片載入失敗，請檢查檔案是否損壞。",
                        "游標參考圖載入失敗，無法切換到這個 .cur / .ani 檔案。", "匯入游標參考圖失敗", "讀取預設失敗：", "預覽失敗：", "預覽錯誤",
                        "游標掛件載入器", "在背景執行", "顯示掛件", "主選單", "結束",
                        "執行錯誤", "啟動錯誤", "掛件載入器執行時發生錯誤，已寫入日誌：\n{0}\n\n{1}",
                        "掛件載入器啟動失敗，已寫入日誌：\n{0}\n\n{1}",
                        "製作名單", "製作人員名單", "教程提示已重設。",
                        "製作人員名單", "策劃：青柚", "程式：青柚", "美術：青柚", "測試：dorralor", "特別感謝：");
                    break;
                case "ja-JP":
                    AddLanguageTexts(
                        "閉じる", "エラー", "通知", "画像ファイル (*.png;*.gif)|*.png;*.gif",
                        "アイコンファイル (*.ico;*.png)|*.ico;*.png",
                        "カーソルまたは画像ファイル (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                        "画像ファイル (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                        "ZIP アーカイブ (*.zip)|*.zip",
                        "カーソルペンダントメーカー", "アンカー物理", "ペンダント名", "カーソルの説明", "作者ホームページ", "ダウンロード URL",
                        "サンプルペンダント", "\r\nペンダントの説明...\r\n\r\n", "リンク1", "リンク2", "リンク3",
                        "ICO / PNG をドロップ", "GIF / PNG をドロップ", "カーソルパックを選択", "{0} の画像を選択", "ロープセグメント画像を選択",
                        "ここには ZIP アーカイブのみインポートできます。", "カーソルパックの読み込みに失敗しました。", "アーカイブ内にインポート可能な .cur / .ani カーソルが見つかりません。",
                        "{0} は ICO または PNG ファイルのみ受け付けます。", "カーソルスロットは GIF、PNG、CUR、ANI のみ受け付けます。",
                        "PicIcon は ICO、PNG、GIF のみ受け付けます。", "ロープ画像は PNG または GIF のみ受け付けます。",
                        "GIF または PNG ファイルのみインポートできます。", "画像の読み込みに失敗しました。ファイルが破損していないか確認してください。",
                        "カーソル参照画像の読み込みに失敗しました。この .cur / .ani ファイルは使用できません。", "カーソル参照のインポートに失敗", "プリセットの読み込みに失敗しました:", "プレビューに失敗しました:", "プレビューエラー",
                        "カーソルペンダントローダー", "バックグラウンドで実行", "ペンダントを表示", "メイン", "終了",
                        "実行エラー", "起動エラー", "ペンダントローダーでエラーが発生し、ログを書き込みました:\n{0}\n\n{1}",
                        "ペンダントローダーの起動に失敗し、ログを書き込みました:\n{0}\n\n{1}",
                        "クレジット", "制作スタッフ", "チュートリアルヒントをリセットしました。",
                        "制作スタッフ", "企画：BrineVan", "プログラム：BrineVan", "アート：BrineVan", "テスト：dorralor", "スペシャルサンクス：");
                    break;
                case "ko-KR":
                    AddLanguageTexts(
                        "닫기", "오류", "알림", "이미지 파일 (*.png;*.gif)|*.png;*.gif",
                        "아이콘 파일 (*.ico;*.png)|*.ico;*.png",
                        "커서 또는 이미지 파일 (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                        "이미지 파일 (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                        "ZIP 압축 파일 (*.zip)|*.zip",
                        "커서 펜던트 제작기", "앵커 물리", "펜던트 이름", "커서 설명", "작성자 홈페이지", "다운로드 URL",
                        "예시 펜던트", "\r\n펜던트 설명...\r\n\r\n", "링크 1", "링크 2", "링크 3",
                        "ICO / PNG 드롭", "GIF / PNG 드롭", "커서 팩 선택", "{0} 이미지 선택", "로프 세그먼트 텍스처 선택",
                        "여기에는 ZIP 압축 파일만 가져올 수 있습니다.", "커서 팩을 읽지 못했습니다.", "압축 파일에서 가져올 수 있는 .cur / .ani 커서를 찾지 못했습니다.",
                        "{0} 영역은 ICO 또는 PNG 파일만 허용합니다.", "커서 슬롯은 GIF, PNG, CUR 또는 ANI 파일만 허용합니다.",
                        "PicIcon은 ICO, PNG 또는 GIF 파일만 허용합니다.", "로프 텍스처는 PNG 또는 GIF 파일만 허용합니다.",
                        "GIF 또는 PNG 파일만 가져올 수 있습니다.", "이미지 로드에 실패했습니다. 파일이 손상되었는지 확인하세요.",
                        "커서 참조 이미지를 로드하지 못했습니다. 이 .cur / .ani 파일은 사용할 수 없습니다.", "커서 참조 가져오기 실패", "프리셋 로드 실패:", "미리보기 실패:", "미리보기 오류",
                        "커서 펜던트 로더", "백그라운드에서 실행", "펜던트 표시", "메인", "종료",
                        "실행 오류", "시작 오류", "펜던트 로더에 오류가 발생하여 로그를 기록했습니다:\n{0}\n\n{1}",
                        "펜던트 로더 시작에 실패하여 로그를 기록했습니다:\n{0}\n\n{1}",
                        "크레딧", "제작진", "튜토리얼 힌트가 초기화되었습니다.",
                        "제작진", "기획: BrineVan", "프로그래밍: BrineVan", "아트: BrineVan", "테스트: dorralor", "특별 감사:");
                    break;
                case "ru-RU":
                    AddLanguageTexts(
                        "Закрыть", "Ошибка", "Предупреждение",
                        "Файлы изображений (*.png;*.gif)|*.png;*.gif",
                        "Файлы значков (*.ico;*.png)|*.ico;*.png",
                        "Файлы курсора или изображений (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                        "Файлы изображений (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                        "ZIP-архивы (*.zip)|*.zip",
                        "Редактор подвески курсора", "Зациклить анимацию", "Название подвески", "Описание курсора", "Страница автора", "URL загрузки",
                        "Название подвески", "\r\nОписание подвески...\r\n\r\n", "Ссылка 1", "Ссылка 2", "Ссылка 3",
                        "Перетащите ICO / PNG", "Перетащите GIF / PNG", "Выберите пак курсоров", "Выберите изображение {0}", "Выберите текстуру верёвки",
                        "Можно импортировать только ZIP-архивы.", "Не удалось прочитать пак курсоров.", "В архиве не найдены файлы курсоров .cur / .ani.",
                        "Область {0} принимает только файлы ICO или PNG.", "Слоты курсоров принимают только GIF, PNG, CUR или ANI.",
                        "PicIcon принимает только ICO, PNG или GIF.", "Текстура верёвки принимает только PNG или GIF.",
                        "Можно импортировать только файлы GIF или PNG.", "Не удалось загрузить изображение. Проверьте, не повреждён ли файл.",
                        "Не удалось загрузить пример изображения курсора. Этот файл .cur / .ani нельзя использовать.", "Не удалось импортировать пример курсора", "Не удалось загрузить пресет:", "Не удалось открыть предпросмотр:", "Ошибка предпросмотра",
                        "Установщик подвески курсора", "Фоновый режим", "Показать подвеску", "Главное", "Выход",
                        "Сбой при выполнении", "Ошибка запуска", "Загрузчик подвески обнаружил ошибку. Сохранено в журнал ошибок:\n{0}\n\n{1}",
                        "Не удалось запустить загрузчик подвески. Сохранено в журнал ошибок:\n{0}\n\n{1}",
                        "Авторы", "Список авторов", "Подсказки были сброшены.",
                        "Список авторов", "Разработчик концепции: BrineVan", "Программирование: BrineVan", "Графика: BrineVan", "Тестирование: dorralor", "Особая благодарность:");
                    break;
                case "es-ES":
                // Both Spanish variants share one set of strings here, and also in the tooltip,
                // tray hint and agreement helpers.
                case "es-419":
                    AddLanguageTexts(
                        "Cerrar", "Error", "Aviso", "Archivos de imagen (*.png;*.gif)|*.png;*.gif",
                        "Archivos de icono (*.ico;*.png)|*.ico;*.png",
                        "Archivos de cursor o imagen (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                        "Archivos de imagen (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                        "Archivos ZIP (*.zip)|*.zip",
                        "Creador de colgantes de cursor", "Física del anclaje", "Nombre del colgante", "Descripción del cursor", "Página del autor", "URL de descarga",
                        "Colgante de ejemplo", "\r\nDescripción del colgante...\r\n\r\n", "Enlace 1", "Enlace 2", "Enlace 3",
                        "Soltar ICO / PNG", "Soltar GIF / PNG", "Seleccionar paquete de cursores", "Seleccionar imagen de {0}", "Seleccionar textura del segmento de cuerda",
                        "Aquí solo se pueden importar archivos ZIP.", "No se pudo leer el paquete de cursores.", "No se encontraron cursores .cur / .ani importables en el archivo.",
                        "{0} solo acepta archivos ICO o PNG.", "Las ranuras de cursor solo aceptan GIF, PNG, CUR o ANI.",
                        "PicIcon solo acepta ICO, PNG o GIF.", "La textura de cuerda solo acepta PNG o GIF.",
                        "Solo se pueden importar archivos GIF o PNG.", "No se pudo cargar la imagen. Comprueba si el archivo está dañado.",
                        "No se pudo cargar la imagen de referencia del cursor. Este archivo .cur / .ani no se puede usar.", "Error al importar referencia de cursor", "No se pudo cargar el preset:", "Error de vista previa:", "Error de vista previa",
                        "Cargador de colgante de cursor", "Ejecutar en segundo plano", "Mostrar colgante", "Principal", "Salir",
                        "Error de ejecución", "Error de inicio", "El cargador de colgante encontró un error y escribió un registro:\n{0}\n\n{1}",
                        "El cargador de colgante no pudo iniciarse y escribió un registro:\n{0}\n\n{1}",
                        "Créditos", "Lista de créditos", "Las pistas del tutorial se han restablecido.",
                        "Lista de créditos", "Planificación: BrineVan", "Programación: BrineVan", "Arte: BrineVan", "Pruebas: dorralor", "Agradecimientos especiales:");
                    break;
                case "pt-BR":
                    AddLanguageTexts(
                        "Fechar", "Erro", "Aviso", "Arquivos de imagem (*.png;*.gif)|*.png;*.gif",
                        "Arquivos de ícone (*.ico;*.png)|*.ico;*.png",
                        "Arquivos de cursor ou imagem (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                        "Arquivos de imagem (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                        "Arquivos ZIP (*.zip)|*.zip",
                        "Criador de pingente de cursor", "Física da âncora", "Nome do pingente", "Descrição do cursor", "Página do autor", "URL de download",
                        "Pingente de exemplo", "\r\nDescrição do pingente...\r\n\r\n", "Link 1", "Link 2", "Link 3",
                        "Solte ICO / PNG", "Solte GIF / PNG", "Selecionar pacote de cursores", "Selecionar imagem de {0}", "Selecionar textura do segmento da corda",
                        "Aqui só é possível importar arquivos ZIP.", "Falha ao ler o pacote de cursores.", "Nenhum cursor .cur / .ani importável foi encontrado no arquivo.",
                        "{0} aceita apenas arquivos ICO ou PNG.", "Slots de cursor aceitam apenas GIF, PNG, CUR ou ANI.",
                        "PicIcon aceita apenas ICO, PNG ou GIF.", "A textura da corda aceita apenas PNG ou GIF.",
                        "Só é possível importar arquivos GIF ou PNG.", "Falha ao carregar a imagem. Verifique se o arquivo está danificado.",
                        "Falha ao carregar a imagem de referência do cursor. Este arquivo .cur / .ani não pode ser usado.", "Falha ao importar referência do cursor", "Falha ao carregar preset:", "Falha na pré-visualização:", "Erro de pré-visualização",
                        "Carregador de pingente de cursor", "Executar em segundo plano", "Mostrar pingente", "Principal", "Sair",
                        "Erro de execução", "Erro de inicialização", "O carregador do pingente encontrou um erro e gravou um log:\n{0}\n\n{1}",
                        "O carregador do pingente não iniciou e gravou um log:\n{0}\n\n{1}",
                        "Créditos", "Lista de créditos", "As dicas do tutorial foram redefinidas.",
                        "Lista de créditos", "Planejamento: BrineVan", "Programação: BrineVan", "Arte: BrineVan", "Testes: dorralor", "Agradecimentos especiais:");
                    break;
                case "de-DE":
                    AddLanguageTexts(
                        "Schließen", "Fehler", "Hinweis", "Bilddateien (*.png;*.gif)|*.png;*.gif",
                        "Symboldateien (*.ico;*.png)|*.ico;*.png",
                        "Cursor- oder Bilddateien (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                        "Bilddateien (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                        "ZIP-Archive (*.zip)|*.zip",
                        "Cursor-Anhänger-Editor", "Ankerphysik", "Anhängername", "Cursorbeschreibung", "Autorenseite", "Download-URL",
                        "Beispiel-Anhänger", "\r\nAnhängerbeschreibung...\r\n\r\n", "Link 1", "Link 2", "Link 3",
                        "ICO / PNG ablegen", "GIF / PNG ablegen", "Cursorpaket auswählen", "{0}-Bild auswählen", "Textur für Seilsegment auswählen",
                        "Hier können nur ZIP-Archive importiert werden.", "Cursorpaket konnte nicht gelesen werden.", "Im Archiv wurden keine importierbaren .cur- / .ani-Cursor gefunden.",
                        "{0} akzeptiert nur ICO- oder PNG-Dateien.", "Cursor-Slots akzeptieren nur GIF, PNG, CUR oder ANI.",
                        "PicIcon akzeptiert nur ICO, PNG oder GIF.", "Seiltexturen akzeptieren nur PNG oder GIF.",
                        "Nur GIF- oder PNG-Dateien können importiert werden.", "Bild konnte nicht geladen werden. Bitte prüfen, ob die Datei beschädigt ist.",
                        "Cursor-Referenzbild konnte nicht geladen werden. Diese .cur- / .ani-Datei kann nicht verwendet werden.", "Import der Cursor-Referenz fehlgeschlagen", "Preset konnte nicht geladen werden:", "Vorschau fehlgeschlagen:", "Vorschaufehler",
                        "Cursor-Anhänger-Loader", "Im Hintergrund ausführen", "Anhänger anzeigen", "Hauptmenü", "Beenden",
                        "Laufzeitfehler", "Startfehler", "Der Anhänger-Loader hat einen Fehler festgestellt und ein Log geschrieben:\n{0}\n\n{1}",
                        "Der Anhänger-Loader konnte nicht starten und hat ein Log geschrieben:\n{0}\n\n{1}",
                        "Credits", "Mitwirkende", "Tutorial-Hinweise wurden zurückgesetzt.",
                        "Mitwirkende", "Planung: BrineVan", "Programmierung: BrineVan", "Grafik: BrineVan", "Test: dorralor", "Besonderer Dank:");
                    break;
                case "fr-FR":
                    AddLanguageTexts(
                        "Fermer", "Erreur", "Avis", "Fichiers image (*.png;*.gif)|*.png;*.gif",
                        "Fichiers icône (*.ico;*.png)|*.ico;*.png",
                        "Fichiers curseur ou image (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                        "Fichiers image (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                        "Archives ZIP (*.zip)|*.zip",
                        "Créateur de pendentif de curseur", "Physique de l'ancrage", "Nom du pendentif", "Description du curseur", "Page de l'auteur", "URL de téléchargement",
                        "Pendentif d'exemple", "\r\nDescription du pendentif...\r\n\r\n", "Lien 1", "Lien 2", "Lien 3",
                        "Déposer ICO / PNG", "Déposer GIF / PNG", "Sélectionner un pack de curseurs", "Sélectionner l'image {0}", "Sélectionner la texture du segment de corde",
                        "Seules les archives ZIP peuvent être importées ici.", "Échec de lecture du pack de curseurs.", "Aucun curseur .cur / .ani importable n'a été trouvé dans l'archive.",
                        "{0} accepte uniquement les fichiers ICO ou PNG.", "Les emplacements de curseur acceptent uniquement GIF, PNG, CUR ou ANI.",
                        "PicIcon accepte uniquement ICO, PNG ou GIF.", "La texture de corde accepte uniquement PNG ou GIF.",
                        "Seuls les fichiers GIF ou PNG peuvent être importés.", "Échec du chargement de l'image. Vérifiez que le fichier n'est pas endommagé.",
                        "Échec du chargement de l'image de référence du curseur. Ce fichier .cur / .ani ne peut pas être utilisé.", "Échec de l'import de la référence du curseur", "Échec du chargement du préréglage :", "Échec de l'aperçu :", "Erreur d'aperçu",
                        "Chargeur de pendentif de curseur", "Exécuter en arrière-plan", "Afficher le pendentif", "Principal", "Quitter",
                        "Erreur d'exécution", "Erreur de démarrage", "Le chargeur de pendentif a rencontré une erreur et a écrit un journal :\n{0}\n\n{1}",
                        "Le chargeur de pendentif n'a pas pu démarrer et a écrit un journal :\n{0}\n\n{1}",
                        "Crédits", "Liste des crédits", "Les astuces du tutoriel ont été réinitialisées.",
                        "Liste des crédits", "Planification : BrineVan", "Programmation : BrineVan", "Art : BrineVan", "Tests : dorralor", "Remerciements spéciaux :");
                    break;
                default:
                    // Applies English again first, so any key the language helper does not set
                    // stays in English. AddNeutralLanguageTexts then applies the matching
                    // language, or English once more for en-US and unknown codes.
                    AddEnglishTexts();
                    AddNeutralLanguageTexts(language);
                    break;
            }

            // Overwrites whatever the switch stored, including the second argument passed to
            // AddLanguageTexts. maker.animationLoop therefore always comes from
            // GetAnimationLoopText.
            texts["maker.animationLoop"] = GetAnimationLoopText(language);
            // AddLanguageTexts does not set tooltips, so this call is where every language gets
            // them.
            ApplyLocalizedToolTipTexts(language);
        }

        /// <summary>
        /// Compares a trimmed, lowercased copy of the code, so "ZH-CN" and "zh-cn" behave alike.
        /// Codes with no case here, en-us among them, get the English set.
        /// </summary>
        private static void ApplyLocalizedToolTipTexts(string language)
        {
            string normalized = (language ?? "").Trim().ToLowerInvariant();
            switch (normalized)
            {
                case "zh-cn":
                    SetToolTipTexts("显示预览", "打开输出文件夹", "删除模式", "其他光标样式", "导入光标包", "输入链接",
                        "名单协议与教程", "保存预设", "禁用中键", "切换到全屏模式", "切换为窗口模式",
                        "切换到全屏模式", "切换光标", "切换通用挂点", "重置教程");
                    break;
                case "zh-tw":
                    SetToolTipTexts("顯示預覽", "開啟輸出資料夾", "刪除模式", "其他游標樣式", "匯入游標包", "輸入連結",
                        "製作名單、協議與教程", "儲存預設", "停用中鍵", "切換到全螢幕模式", "切換為視窗模式",
                        "切換到全螢幕模式", "切換游標", "切換通用掛點", "重置教程");
                    break;
                case "ja-jp":
                    SetToolTipTexts("プレビューを表示", "出力フォルダーを開く", "削除モード", "他のカーソルスタイル",
                        "カーソルパックをインポート", "リンクを編集", "クレジット・規約・チュートリアル", "プリセットを保存", "中クリックを無効化",
                        "全画面モードに切り替え", "ウィンドウモードに切り替え",
                        "全画面モードに切り替え", "カーソルを切り替え", "共通アンカーを切り替え", "チュートリアルをリセット");
                    break;
                case "ko-kr":
                    SetToolTipTexts("미리보기 표시", "출력 폴더 열기", "삭제 모드", "다른 커서 스타일",
                        "커서 팩 가져오기", "링크 편집", "크레딧, 약관 및 튜토리얼", "프리셋 저장", "가운데 클릭 비활성화",
                        "전체 화면 모드로 전환", "창 모드로 전환",
                        "전체 화면 모드로 전환", "커서 전환", "공통 앵커 전환", "튜토리얼 재설정");
                    break;
                case "ru-ru":
                    SetToolTipTexts("Показать предпросмотр", "Открыть папку вывода", "Режим удаления", "Другие стили курсора",
                        "Импортировать пак курсоров", "Изменить ссылки", "Авторы, условия и уроки", "Сохранить пресет", "Отключить среднюю кнопку",
                        "Переключить в полноэкранный режим", "Переключить в оконный режим",
                        "Переключить в полноэкранный режим", "Переключить курсор", "Переключить общий якорь", "Сбросить обучение");
                    break;
                case "es-es":
                case "es-419":
                    SetToolTipTexts("Mostrar vista previa", "Abrir carpeta de salida", "Modo eliminar", "Otros estilos de cursor",
                        "Importar paquete de cursores", "Editar enlaces", "Créditos, acuerdo y tutoriales", "Guardar preset", "Desactivar clic central",
                        "Cambiar al modo pantalla completa", "Cambiar al modo ventana",
                        "Cambiar al modo pantalla completa", "Cambiar cursor", "Cambiar ancla común", "Reiniciar tutorial");
                    break;
                case "pt-br":
                case "pt-pt":
                    SetToolTipTexts("Mostrar prévia", "Abrir pasta de saída", "Modo de exclusão", "Outros estilos de cursor",
                        "Importar pacote de cursores", "Editar links", "Créditos, termos e tutoriais", "Salvar preset", "Desativar clique do meio",
                        "Alternar para modo de tela cheia", "Alternar para modo janela",
                        "Alternar para modo de tela cheia", "Alternar cursor", "Alternar âncora comum", "Redefinir tutorial");
                    break;
                case "de-de":
                    SetToolTipTexts("Vorschau anzeigen", "Ausgabeordner öffnen", "Löschmodus", "Weitere Cursorstile",
                        "Cursorpaket importieren", "Links bearbeiten", "Credits, Vereinbarung und Tutorials", "Preset speichern", "Mittlere Maustaste deaktivieren",
                        "Zum Vollbildmodus wechseln", "Zum Fenstermodus wechseln",
                        "Zum Vollbildmodus wechseln", "Cursor wechseln", "Gemeinsamen Anker wechseln", "Tutorial zurücksetzen");
                    break;
                case "fr-fr":
                    SetToolTipTexts("Afficher l'aperçu", "Ouvrir le dossier de sortie", "Mode suppression", "Autres styles de curseur",
                        "Importer un pack de curseurs", "Modifier les liens", "Crédits, accord et tutoriels", "Enregistrer le préréglage", "Désactiver le clic du milieu",
                        "Passer en mode plein écran", "Passer en mode fenêtre",
                        "Passer en mode plein écran", "Changer de curseur", "Changer l'ancre commune", "Réinitialiser le tutoriel");
                    break;
                case "pl-pl":
                    SetToolTipTexts("Pokaż podgląd", "Otwórz folder wyjściowy", "Tryb usuwania", "Inne style kursora",
                        "Importuj pakiet kursorów", "Edytuj linki", "Autorzy, umowa i samouczki", "Zapisz preset", "Wyłącz środkowy klik",
                        "Przełącz na tryb pełnoekranowy", "Przełącz na tryb okna",
                        "Przełącz na tryb pełnoekranowy", "Przełącz kursor", "Przełącz wspólną kotwicę", "Resetuj samouczek");
                    break;
                case "tr-tr":
                    SetToolTipTexts("Önizlemeyi göster", "Çıktı klasörünü aç", "Silme modu", "Diğer imleç stilleri",
                        "İmleç paketini içe aktar", "Bağlantıları düzenle", "Katkılar, sözleşme ve öğreticiler", "Ön ayarı kaydet", "Orta tıklamayı devre dışı bırak",
                        "Tam ekran moduna geç", "Pencere moduna geç",
                        "Tam ekran moduna geç", "İmleci değiştir", "Ortak bağlantıyı değiştir", "Öğreticiyi sıfırla");
                    break;
                case "it-it":
                    SetToolTipTexts("Mostra anteprima", "Apri cartella di output", "Modalità eliminazione", "Altri stili cursore",
                        "Importa pacchetto cursori", "Modifica link", "Crediti, accordo e tutorial", "Salva preset", "Disattiva clic centrale",
                        "Passa alla modalità schermo intero", "Passa alla modalità finestra",
                        "Passa alla modalità schermo intero", "Cambia cursore", "Cambia ancoraggio comune", "Reimposta tutorial");
                    break;
                case "th-th":
                    SetToolTipTexts("แสดงตัวอย่าง", "เปิดโฟลเดอร์ output", "โหมดลบ", "สไตล์เคอร์เซอร์อื่น",
                        "นำเข้าแพ็กเคอร์เซอร์", "แก้ไขลิงก์", "เครดิต ข้อตกลง และบทช่วยสอน", "บันทึกพรีเซ็ต", "ปิดคลิกกลาง",
                        "สลับเป็นโหมดเต็มหน้าจอ", "สลับเป็นโหมดหน้าต่าง",
                        "สลับเป็นโหมดเต็มหน้าจอ", "สลับเคอร์เซอร์", "สลับจุดยึดทั่วไป", "รีเซ็ตบทช่วยสอน");
                    break;
                case "uk-ua":
                    SetToolTipTexts("Показати перегляд", "Відкрити папку виводу", "Режим видалення", "Інші стилі курсора",
                        "Імпортувати пакет курсорів", "Редагувати посилання", "Автори, угода та навчання", "Зберегти пресет", "Вимкнути середню кнопку",
                        "Перемкнути у повноекранний режим", "Перемкнути у віконний режим",
                        "Перемкнути у повноекранний режим", "Перемкнути курсор", "Перемкнути спільне кріплення", "Скинути навчання");
                    break;
                case "id-id":
                    SetToolTipTexts("Tampilkan pratinjau", "Buka folder output", "Mode hapus", "Gaya kursor lain",
                        "Impor paket kursor", "Edit tautan", "Kredit, perjanjian, dan tutorial", "Simpan preset", "Nonaktifkan klik tengah",
                        "Beralih ke mode layar penuh", "Beralih ke mode jendela",
                        "Beralih ke mode layar penuh", "Ganti kursor", "Ganti jangkar umum", "Reset tutorial");
                    break;
                case "vi-vn":
                    SetToolTipTexts("Hiển thị xem trước", "Mở thư mục đầu ra", "Chế độ xóa", "Kiểu con trỏ khác",
                        "Nhập gói con trỏ", "Sửa liên kết", "Ghi công, thỏa thuận và hướng dẫn", "Lưu preset", "Tắt nhấp giữa",
                        "Chuyển sang chế độ toàn màn hình", "Chuyển sang chế độ cửa sổ",
                        "Chuyển sang chế độ toàn màn hình", "Đổi con trỏ", "Đổi neo chung", "Đặt lại hướng dẫn");
                    break;
                case "nl-nl":
                    SetToolTipTexts("Voorbeeld tonen", "Outputmap openen", "Verwijdermodus", "Andere cursorstijlen",
                        "Cursorpakket importeren", "Links bewerken", "Credits, overeenkomst en tutorials", "Preset opslaan", "Middelklik uitschakelen",
                        "Overschakelen naar volledig scherm", "Overschakelen naar venstermodus",
                        "Overschakelen naar volledig scherm", "Cursor wisselen", "Gemeenschappelijk anker wisselen", "Tutorial resetten");
                    break;
                case "cs-cz":
                    SetToolTipTexts("Zobrazit náhled", "Otevřít výstupní složku", "Režim odstranění", "Další styly kurzoru",
                        "Importovat balíček kurzorů", "Upravit odkazy", "Autoři, dohoda a návody", "Uložit preset", "Vypnout prostřední kliknutí",
                        "Přepnout do režimu celé obrazovky", "Přepnout do režimu okna",
                        "Přepnout do režimu celé obrazovky", "Přepnout kurzor", "Přepnout společnou kotvu", "Resetovat návod");
                    break;
                case "hu-hu":
                    SetToolTipTexts("Előnézet megjelenítése", "Kimeneti mappa megnyitása", "Törlés mód", "További kurzorstílusok",
                        "Kurzorcsomag importálása", "Linkek szerkesztése", "Közreműködők, megállapodás és oktatóanyagok", "Preset mentése", "Középső kattintás letiltása",
                        "Váltás teljes képernyős módra", "Váltás ablakos módra",
                        "Váltás teljes képernyős módra", "Kurzor váltása", "Közös horgony váltása", "Oktatóanyag visszaállítása");
                    break;
                case "sv-se":
                    SetToolTipTexts("Visa förhandsvisning", "Öppna utdatamapp", "Raderingsläge", "Fler pekarstilar",
                        "Importera pekarpaket", "Redigera länkar", "Medverkande, avtal och handledningar", "Spara preset", "Inaktivera mittklick",
                        "Växla till helskärmsläge", "Växla till fönsterläge",
                        "Växla till helskärmsläge", "Byt pekare", "Byt gemensamt ankare", "Återställ handledning");
                    break;
                case "fi-fi":
                    SetToolTipTexts("Näytä esikatselu", "Avaa tulostuskansio", "Poistotila", "Muut kohdistintyylit",
                        "Tuo kohdistinpaketti", "Muokkaa linkkejä", "Tekijät, sopimus ja ohjeet", "Tallenna preset", "Poista keskipainike käytöstä",
                        "Vaihda koko näytön tilaan", "Vaihda ikkunatilaan",
                        "Vaihda koko näytön tilaan", "Vaihda kohdistin", "Vaihda yhteinen ankkuri", "Nollaa ohje");
                    break;
                case "da-dk":
                    SetToolTipTexts("Vis forhåndsvisning", "Åbn outputmappe", "Sletningstilstand", "Andre markørstile",
                        "Importér markørpakke", "Rediger links", "Credits, aftale og tutorials", "Gem preset", "Deaktiver midterklik",
                        "Skift til fuldskærmstilstand", "Skift til vinduestilstand",
                        "Skift til fuldskærmstilstand", "Skift markør", "Skift fælles anker", "Nulstil tutorial");
                    break;
                case "nb-no":
                    SetToolTipTexts("Vis forhåndsvisning", "Åpne utdatamappe", "Slettemodus", "Andre pekerstiler",
                        "Importer pekerpakke", "Rediger lenker", "Kreditering, avtale og veiledninger", "Lagre preset", "Deaktiver midtklikk",
                        "Bytt til fullskjermmodus", "Bytt til vindusmodus",
                        "Bytt til fullskjermmodus", "Bytt peker", "Bytt felles anker", "Tilbakestill veiledning");
                    break;
                case "ro-ro":
                    SetToolTipTexts("Afișează previzualizarea", "Deschide folderul de ieșire", "Mod ștergere", "Alte stiluri de cursor",
                        "Importă pachet cursor", "Editează linkuri", "Credite, acord și tutoriale", "Salvează preset", "Dezactivează clicul din mijloc",
                        "Comută la modul ecran complet", "Comută la modul fereastră",
                        "Comută la modul ecran complet", "Schimbă cursorul", "Schimbă ancora comună", "Resetează tutorialul");
                    break;
                case "el-gr":
                    SetToolTipTexts("Εμφάνιση προεπισκόπησης", "Άνοιγμα φακέλου εξόδου", "Λειτουργία διαγραφής", "Άλλα στυλ δρομέα",
                        "Εισαγωγή πακέτου δρομέων", "Επεξεργασία συνδέσμων", "Συντελεστές, συμφωνία και οδηγοί", "Αποθήκευση preset", "Απενεργοποίηση μεσαίου κλικ",
                        "Εναλλαγή σε λειτουργία πλήρους οθόνης", "Εναλλαγή σε λειτουργία παραθύρου",
                        "Εναλλαγή σε λειτουργία πλήρους οθόνης", "Αλλαγή δρομέα", "Αλλαγή κοινής άγκυρας", "Επαναφορά οδηγού");
                    break;
                case "bg-bg":
                    SetToolTipTexts("Показване на преглед", "Отвори изходната папка", "Режим изтриване", "Други стилове курсори",
                        "Импортиране на пакет курсори", "Редактиране на връзки", "Кредити, споразумение и уроци", "Запази preset", "Изключи средния клик",
                        "Превключване към режим на цял екран", "Превключване към прозоречен режим",
                        "Превключване към режим на цял екран", "Смяна на курсора", "Смяна на общата котва", "Нулирай урока");
                    break;
                case "ar-sa":
                    SetToolTipTexts("عرض المعاينة", "فتح مجلد الإخراج", "وضع الحذف", "أنماط مؤشر أخرى",
                        "استيراد حزمة المؤشرات", "تحرير الروابط", "الاعتمادات والاتفاقية والدروس", "حفظ الإعداد المسبق", "تعطيل النقر الأوسط",
                        "التبديل إلى وضع ملء الشاشة", "التبديل إلى وضع النافذة",
                        "التبديل إلى وضع ملء الشاشة", "تبديل المؤشر", "تبديل نقطة التعليق العامة", "إعادة تعيين الدرس");
                    break;
                default:
                    SetToolTipTexts("Show preview", "Open output folder", "Delete mode", "More cursor styles",
                        "Import cursor pack", "Edit links", "Credits, agreement, and tutorials", "Save preset", "Disable middle click",
                        "Switch to fullscreen mode", "Switch to window mode",
                        "Switch to fullscreen mode", "Switch cursor", "Switch common anchor", "Reset tutorial");
                    break;
            }
        }

        /// <summary>
        /// The arguments are positional and must follow this key order. loaderObsMode and
        /// loaderFullscreenMode get the same text, since both mean switching to fullscreen.
        /// </summary>
        private static void SetToolTipTexts(string makerPreview, string makerOpenOutput, string makerDeleteMode,
            string makerMoreCursors, string makerImportZip, string makerLinks, string makerProductionList,
            string makerSavePreset, string loaderDisableMiddleClick, string loaderObsMode, string loaderWindowMode,
            string loaderFullscreenMode, string loaderSwitchCursor, string loaderAnchorPreset, string productionResetTutorial)
        {
            texts["maker.tooltip.preview"] = makerPreview;
            texts["maker.tooltip.openOutput"] = makerOpenOutput;
            texts["maker.tooltip.deleteMode"] = makerDeleteMode;
            texts["maker.tooltip.moreCursors"] = makerMoreCursors;
            texts["maker.tooltip.importZip"] = makerImportZip;
            texts["maker.tooltip.links"] = makerLinks;
            texts["maker.tooltip.productionList"] = makerProductionList;
            texts["maker.tooltip.savePreset"] = makerSavePreset;
            texts["loader.tooltip.disableMiddleClick"] = loaderDisableMiddleClick;
            texts["loader.tooltip.obsMode"] = loaderObsMode;
            texts["loader.tooltip.windowMode"] = loaderWindowMode;
            texts["loader.tooltip.fullscreenMode"] = loaderFullscreenMode;
            texts["loader.tooltip.switchCursor"] = loaderSwitchCursor;
            texts["loader.tooltip.anchorPreset"] = loaderAnchorPreset;
            texts["production.tooltip.resetTutorial"] = productionResetTutorial;
        }

        /// <summary>
        /// Handles the codes that reach the default branch of AddLocalizedTexts, comparing them
        /// case-insensitively. Each match applies its strings and returns. The Nordic languages and
        /// the last four are handed to smaller helpers, and anything left over, which includes
        /// en-US, gets English again.
        /// </summary>
        private static void AddNeutralLanguageTexts(string language)
        {
            if (string.Equals(language, "pl-PL", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Zamknij", "Błąd", "Uwaga",
                    "Pliki obrazów (*.png;*.gif)|*.png;*.gif",
                    "Pliki ikon (*.ico;*.png)|*.ico;*.png",
                    "Pliki kursora lub obrazu (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Pliki obrazów (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "Archiwa ZIP (*.zip)|*.zip",
                    "Kreator zawieszki kursora", "Fizyka punktu zaczepienia", "Nazwa zawieszki", "Opis kursora", "Strona autora", "Adres pobierania",
                    "Przykładowa zawieszka", "\r\nOpis zawieszki...\r\n\r\n", "Link 1", "Link 2", "Link 3",
                    "Upuść ICO / PNG", "Upuść GIF / PNG", "Wybierz pakiet kursorów", "Wybierz obraz {0}", "Wybierz teksturę segmentu liny",
                    "Tutaj można importować tylko archiwa ZIP.", "Nie udało się odczytać pakietu kursorów.", "W archiwum nie znaleziono kursorów .cur / .ani do importu.",
                    "{0} akceptuje tylko pliki ICO lub PNG.", "Sloty kursora akceptują tylko GIF, PNG, CUR lub ANI.",
                    "PicIcon akceptuje tylko ICO, PNG lub GIF.", "Tekstura liny akceptuje tylko PNG lub GIF.",
                    "Można importować tylko pliki GIF lub PNG.", "Nie udało się wczytać obrazu. Sprawdź, czy plik nie jest uszkodzony.",
                    "Nie udało się wczytać obrazu referencyjnego kursora. Tego pliku .cur / .ani nie można użyć.", "Import referencji kursora nie powiódł się", "Nie udało się wczytać presetu:", "Podgląd nie powiódł się:", "Błąd podglądu",
                    "Loader zawieszki kursora", "Uruchom w tle", "Pokaż zawieszkę", "Główne", "Wyjdź",
                    "Błąd działania", "Błąd uruchamiania", "Loader zawieszki napotkał błąd i zapisał log:\n{0}\n\n{1}",
                    "Loader zawieszki nie uruchomił się i zapisał log:\n{0}\n\n{1}",
                    "Autorzy", "Lista autorów", "Podpowiedzi samouczka zostały zresetowane.",
                    "Lista autorów", "Planowanie: BrineVan", "Programowanie: BrineVan", "Grafika: BrineVan", "Testy: dorralor", "Specjalne podziękowania:");
                return;
            }

            if (string.Equals(language, "tr-TR", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Kapat", "Hata", "Bildirim",
                    "Görüntü dosyaları (*.png;*.gif)|*.png;*.gif",
                    "Simge dosyaları (*.ico;*.png)|*.ico;*.png",
                    "İmleç veya görüntü dosyaları (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Görüntü dosyaları (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "ZIP arşivleri (*.zip)|*.zip",
                    "İmleç Süsü Yapıcı", "Bağlantı fiziği", "Süs adı", "İmleç açıklaması", "Yazar sayfası", "İndirme URL'si",
                    "Örnek süs", "\r\nSüs açıklaması...\r\n\r\n", "Bağlantı 1", "Bağlantı 2", "Bağlantı 3",
                    "ICO / PNG bırak", "GIF / PNG bırak", "İmleç paketini seç", "{0} görüntüsünü seç", "Halat parçası dokusunu seç",
                    "Buraya yalnızca ZIP arşivleri aktarılabilir.", "İmleç paketi okunamadı.", "Arşivde içe aktarılabilir .cur / .ani imleç dosyası bulunamadı.",
                    "{0} yalnızca ICO veya PNG dosyalarını kabul eder.", "İmleç yuvaları yalnızca GIF, PNG, CUR veya ANI kabul eder.",
                    "PicIcon yalnızca ICO, PNG veya GIF kabul eder.", "Halat dokusu yalnızca PNG veya GIF kabul eder.",
                    "Yalnızca GIF veya PNG dosyaları aktarılabilir.", "Görüntü yüklenemedi. Dosyanın bozuk olup olmadığını kontrol edin.",
                    "İmleç referans görüntüsü yüklenemedi. Bu .cur / .ani dosyası kullanılamaz.", "İmleç referansı içe aktarılamadı", "Ön ayar yüklenemedi:", "Önizleme başarısız:", "Önizleme hatası",
                    "İmleç Süsü Yükleyici", "Arka planda çalıştır", "Süsü göster", "Ana", "Çıkış",
                    "Çalışma hatası", "Başlatma hatası", "Süs yükleyici bir hatayla karşılaştı ve günlük yazdı:\n{0}\n\n{1}",
                    "Süs yükleyici başlatılamadı ve günlük yazdı:\n{0}\n\n{1}",
                    "Katkılar", "Katkıda bulunanlar", "Öğretici ipuçları sıfırlandı.",
                    "Katkıda bulunanlar", "Planlama: BrineVan", "Programlama: BrineVan", "Sanat: BrineVan", "Test: dorralor", "Özel teşekkürler:");
                return;
            }

            if (string.Equals(language, "it-IT", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Chiudi", "Errore", "Avviso",
                    "File immagine (*.png;*.gif)|*.png;*.gif",
                    "File icona (*.ico;*.png)|*.ico;*.png",
                    "File cursore o immagine (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "File immagine (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "Archivi ZIP (*.zip)|*.zip",
                    "Creatore di pendenti per cursore", "Fisica dell'ancoraggio", "Nome del pendente", "Descrizione del cursore", "Pagina dell'autore", "URL di download",
                    "Pendente di esempio", "\r\nDescrizione del pendente...\r\n\r\n", "Link 1", "Link 2", "Link 3",
                    "Trascina ICO / PNG", "Trascina GIF / PNG", "Seleziona pacchetto cursori", "Seleziona immagine {0}", "Seleziona texture del segmento di corda",
                    "Qui si possono importare solo archivi ZIP.", "Impossibile leggere il pacchetto cursori.", "Nell'archivio non sono stati trovati cursori .cur / .ani importabili.",
                    "{0} accetta solo file ICO o PNG.", "Gli slot cursore accettano solo GIF, PNG, CUR o ANI.",
                    "PicIcon accetta solo ICO, PNG o GIF.", "La texture della corda accetta solo PNG o GIF.",
                    "Si possono importare solo file GIF o PNG.", "Caricamento immagine non riuscito. Controlla che il file non sia danneggiato.",
                    "Caricamento dell'immagine di riferimento del cursore non riuscito. Questo file .cur / .ani non può essere usato.", "Importazione riferimento cursore non riuscita", "Caricamento preset non riuscito:", "Anteprima non riuscita:", "Errore anteprima",
                    "Caricatore pendente cursore", "Esegui in background", "Mostra pendente", "Principale", "Esci",
                    "Errore di esecuzione", "Errore di avvio", "Il caricatore del pendente ha rilevato un errore e ha scritto un log:\n{0}\n\n{1}",
                    "Il caricatore del pendente non si è avviato e ha scritto un log:\n{0}\n\n{1}",
                    "Crediti", "Elenco crediti", "I suggerimenti del tutorial sono stati reimpostati.",
                    "Elenco crediti", "Pianificazione: BrineVan", "Programmazione: BrineVan", "Grafica: BrineVan", "Test: dorralor", "Ringraziamenti speciali:");
                return;
            }

            if (string.Equals(language, "uk-UA", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Закрити", "Помилка", "Сповіщення",
                    "Файли зображень (*.png;*.gif)|*.png;*.gif",
                    "Файли піктограм (*.ico;*.png)|*.ico;*.png",
                    "Файли курсора або зображення (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Файли зображень (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "ZIP-архіви (*.zip)|*.zip",
                    "Редактор підвіски курсора", "Фізика кріплення", "Назва підвіски", "Опис курсора", "Сторінка автора", "URL завантаження",
                    "Приклад підвіски", "\r\nОпис підвіски...\r\n\r\n", "Посилання 1", "Посилання 2", "Посилання 3",
                    "Перетягніть ICO / PNG", "Перетягніть GIF / PNG", "Виберіть пакет курсорів", "Виберіть зображення {0}", "Виберіть текстуру сегмента мотузки",
                    "Тут можна імпортувати лише ZIP-архіви.", "Не вдалося прочитати пакет курсорів.", "В архіві не знайдено імпортованих курсорів .cur / .ani.",
                    "Область {0} приймає лише файли ICO або PNG.", "Слоти курсорів приймають лише GIF, PNG, CUR або ANI.",
                    "PicIcon приймає лише ICO, PNG або GIF.", "Текстура мотузки приймає лише PNG або GIF.",
                    "Можна імпортувати лише файли GIF або PNG.", "Не вдалося завантажити зображення. Перевірте, чи файл не пошкоджено.",
                    "Не вдалося завантажити еталонне зображення курсора. Цей файл .cur / .ani не можна використати.", "Не вдалося імпортувати еталон курсора", "Не вдалося завантажити пресет:", "Попередній перегляд не вдався:", "Помилка перегляду",
                    "Завантажувач підвіски курсора", "Запускати у фоні", "Показати підвіску", "Головне", "Вихід",
                    "Помилка виконання", "Помилка запуску", "Завантажувач підвіски зіткнувся з помилкою та записав журнал:\n{0}\n\n{1}",
                    "Не вдалося запустити завантажувач підвіски, журнал записано:\n{0}\n\n{1}",
                    "Автори", "Список авторів", "Підказки навчання скинуто.",
                    "Список авторів", "Планування: BrineVan", "Програмування: BrineVan", "Графіка: BrineVan", "Тестування: dorralor", "Особлива подяка:");
                return;
            }

            if (string.Equals(language, "id-ID", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Tutup", "Kesalahan", "Pemberitahuan",
                    "File gambar (*.png;*.gif)|*.png;*.gif",
                    "File ikon (*.ico;*.png)|*.ico;*.png",
                    "File kursor atau gambar (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "File gambar (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "Arsip ZIP (*.zip)|*.zip",
                    "Pembuat Liontin Kursor", "Fisika jangkar", "Nama liontin", "Deskripsi kursor", "Halaman penulis", "URL unduhan",
                    "Contoh liontin", "\r\nDeskripsi liontin...\r\n\r\n", "Tautan 1", "Tautan 2", "Tautan 3",
                    "Letakkan ICO / PNG", "Letakkan GIF / PNG", "Pilih paket kursor", "Pilih gambar {0}", "Pilih tekstur segmen tali",
                    "Hanya arsip ZIP yang dapat diimpor di sini.", "Gagal membaca paket kursor.", "Tidak ada file kursor .cur / .ani yang dapat diimpor di arsip.",
                    "{0} hanya menerima file ICO atau PNG.", "Slot kursor hanya menerima GIF, PNG, CUR, atau ANI.",
                    "PicIcon hanya menerima ICO, PNG, atau GIF.", "Tekstur tali hanya menerima PNG atau GIF.",
                    "Hanya file GIF atau PNG yang dapat diimpor.", "Gagal memuat gambar. Periksa apakah file rusak.",
                    "Gagal memuat gambar referensi kursor. File .cur / .ani ini tidak dapat digunakan.", "Gagal mengimpor referensi kursor", "Gagal memuat preset:", "Pratinjau gagal:", "Kesalahan pratinjau",
                    "Pemuat Liontin Kursor", "Jalankan di latar belakang", "Tampilkan liontin", "Utama", "Keluar",
                    "Kesalahan runtime", "Kesalahan startup", "Pemuat liontin mengalami kesalahan dan menulis log:\n{0}\n\n{1}",
                    "Pemuat liontin gagal dimulai dan menulis log:\n{0}\n\n{1}",
                    "Kredit", "Daftar kredit", "Petunjuk tutorial telah direset.",
                    "Daftar kredit", "Perencanaan: BrineVan", "Pemrograman: BrineVan", "Seni: BrineVan", "Pengujian: dorralor", "Terima kasih khusus:");
                return;
            }

            if (string.Equals(language, "vi-VN", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Đóng", "Lỗi", "Thông báo",
                    "Tệp hình ảnh (*.png;*.gif)|*.png;*.gif",
                    "Tệp biểu tượng (*.ico;*.png)|*.ico;*.png",
                    "Tệp con trỏ hoặc hình ảnh (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Tệp hình ảnh (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "Tệp ZIP (*.zip)|*.zip",
                    "Trình tạo mặt dây con trỏ", "Vật lý điểm treo", "Tên mặt dây", "Mô tả con trỏ", "Trang tác giả", "URL tải xuống",
                    "Mặt dây mẫu", "\r\nMô tả mặt dây...\r\n\r\n", "Liên kết 1", "Liên kết 2", "Liên kết 3",
                    "Thả ICO / PNG", "Thả GIF / PNG", "Chọn gói con trỏ", "Chọn hình ảnh {0}", "Chọn texture đoạn dây",
                    "Chỉ có thể nhập tệp ZIP tại đây.", "Không đọc được gói con trỏ.", "Không tìm thấy tệp con trỏ .cur / .ani có thể nhập trong gói.",
                    "Khu vực {0} chỉ nhận tệp ICO hoặc PNG.", "Ô con trỏ chỉ nhận GIF, PNG, CUR hoặc ANI.",
                    "PicIcon chỉ nhận ICO, PNG hoặc GIF.", "Texture dây chỉ nhận PNG hoặc GIF.",
                    "Chỉ có thể nhập tệp GIF hoặc PNG.", "Không tải được hình ảnh. Vui lòng kiểm tra tệp có bị hỏng không.",
                    "Không tải được hình ảnh tham chiếu con trỏ. Không thể dùng tệp .cur / .ani này.", "Nhập tham chiếu con trỏ thất bại", "Không tải được preset:", "Xem trước thất bại:", "Lỗi xem trước",
                    "Trình tải mặt dây con trỏ", "Chạy nền", "Hiển thị mặt dây", "Chính", "Thoát",
                    "Lỗi runtime", "Lỗi khởi động", "Trình tải mặt dây gặp lỗi và đã ghi log:\n{0}\n\n{1}",
                    "Trình tải mặt dây khởi động thất bại và đã ghi log:\n{0}\n\n{1}",
                    "Ghi công", "Danh sách ghi công", "Gợi ý hướng dẫn đã được đặt lại.",
                    "Danh sách ghi công", "Lập kế hoạch: BrineVan", "Lập trình: BrineVan", "Mỹ thuật: BrineVan", "Kiểm thử: dorralor", "Đặc biệt cảm ơn:");
                return;
            }

            if (string.Equals(language, "th-TH", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "ปิด", "ข้อผิดพลาด", "แจ้งเตือน",
                    "ไฟล์รูปภาพ (*.png;*.gif)|*.png;*.gif",
                    "ไฟล์ไอคอน (*.ico;*.png)|*.ico;*.png",
                    "ไฟล์เคอร์เซอร์หรือรูปภาพ (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "ไฟล์รูปภาพ (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "ไฟล์ ZIP (*.zip)|*.zip",
                    "เครื่องมือสร้างจี้เคอร์เซอร์", "ฟิสิกส์จุดยึด", "ชื่อจี้", "คำอธิบายเคอร์เซอร์", "หน้าเว็บผู้สร้าง", "URL ดาวน์โหลด",
                    "จี้ตัวอย่าง", "\r\nคำอธิบายจี้...\r\n\r\n", "ลิงก์ 1", "ลิงก์ 2", "ลิงก์ 3",
                    "วาง ICO / PNG", "วาง GIF / PNG", "เลือกแพ็กเคอร์เซอร์", "เลือกรูปภาพ {0}", "เลือกพื้นผิวท่อนเชือก",
                    "นำเข้าได้เฉพาะไฟล์ ZIP ที่นี่", "อ่านแพ็กเคอร์เซอร์ไม่สำเร็จ", "ไม่พบไฟล์เคอร์เซอร์ .cur / .ani ที่นำเข้าได้ในแพ็ก",
                    "พื้นที่ {0} รับเฉพาะไฟล์ ICO หรือ PNG", "ช่องเคอร์เซอร์รับเฉพาะ GIF, PNG, CUR หรือ ANI",
                    "PicIcon รับเฉพาะ ICO, PNG หรือ GIF", "พื้นผิวเชือกรับเฉพาะ PNG หรือ GIF",
                    "นำเข้าได้เฉพาะไฟล์ GIF หรือ PNG", "โหลดรูปภาพไม่สำเร็จ โปรดตรวจสอบว่าไฟล์เสียหายหรือไม่",
                    "โหลดรูปอ้างอิงเคอร์เซอร์ไม่สำเร็จ ไม่สามารถใช้ไฟล์ .cur / .ani นี้ได้", "นำเข้ารูปอ้างอิงเคอร์เซอร์ไม่สำเร็จ", "โหลดพรีเซ็ตไม่สำเร็จ:", "แสดงตัวอย่างไม่สำเร็จ:", "ข้อผิดพลาดตัวอย่าง",
                    "ตัวโหลดจี้เคอร์เซอร์", "ทำงานเบื้องหลัง", "แสดงจี้", "หลัก", "ออก",
                    "ข้อผิดพลาดขณะทำงาน", "ข้อผิดพลาดเริ่มต้น", "ตัวโหลดจี้พบข้อผิดพลาดและบันทึก log:\n{0}\n\n{1}",
                    "ตัวโหลดจี้เริ่มต้นไม่สำเร็จและบันทึก log:\n{0}\n\n{1}",
                    "เครดิต", "รายชื่อเครดิต", "รีเซ็ตคำแนะนำสอนใช้งานแล้ว",
                    "รายชื่อเครดิต", "วางแผน: BrineVan", "โปรแกรม: BrineVan", "ศิลป์: BrineVan", "ทดสอบ: dorralor", "ขอบคุณพิเศษ:");
                return;
            }

            if (string.Equals(language, "nl-NL", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Sluiten", "Fout", "Melding",
                    "Afbeeldingsbestanden (*.png;*.gif)|*.png;*.gif",
                    "Pictogrambestanden (*.ico;*.png)|*.ico;*.png",
                    "Cursor- of afbeeldingsbestanden (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Afbeeldingsbestanden (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "ZIP-archieven (*.zip)|*.zip",
                    "Cursorhanger-maker", "Ankerfysica", "Naam van hanger", "Cursorbeschrijving", "Auteurspagina", "Download-URL",
                    "Voorbeeldhanger", "\r\nBeschrijving van hanger...\r\n\r\n", "Link 1", "Link 2", "Link 3",
                    "ICO / PNG neerzetten", "GIF / PNG neerzetten", "Cursorpakket selecteren", "{0}-afbeelding selecteren", "Textuur van touwsegment selecteren",
                    "Hier kunnen alleen ZIP-archieven worden geïmporteerd.", "Cursorpakket lezen mislukt.", "Geen importeerbare .cur / .ani-cursors gevonden in het archief.",
                    "{0} accepteert alleen ICO- of PNG-bestanden.", "Cursorslots accepteren alleen GIF, PNG, CUR of ANI.",
                    "PicIcon accepteert alleen ICO, PNG of GIF.", "Touwtextuur accepteert alleen PNG of GIF.",
                    "Alleen GIF- of PNG-bestanden kunnen worden geïmporteerd.", "Afbeelding laden mislukt. Controleer of het bestand beschadigd is.",
                    "Referentieafbeelding van cursor laden mislukt. Dit .cur / .ani-bestand kan niet worden gebruikt.", "Cursorreferentie importeren mislukt", "Preset laden mislukt:", "Voorbeeld mislukt:", "Voorbeeldfout",
                    "Cursorhanger-lader", "Op achtergrond uitvoeren", "Hanger tonen", "Hoofd", "Afsluiten",
                    "Runtimefout", "Opstartfout", "De hangerlader heeft een fout gevonden en een log geschreven:\n{0}\n\n{1}",
                    "De hangerlader kon niet starten en heeft een log geschreven:\n{0}\n\n{1}",
                    "Credits", "Creditlijst", "Tutorialtips zijn gereset.",
                    "Creditlijst", "Planning: BrineVan", "Programmering: BrineVan", "Art: BrineVan", "Test: dorralor", "Speciale dank:");
                return;
            }

            if (string.Equals(language, "cs-CZ", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Zavřít", "Chyba", "Upozornění",
                    "Soubory obrázků (*.png;*.gif)|*.png;*.gif",
                    "Soubory ikon (*.ico;*.png)|*.ico;*.png",
                    "Soubory kurzoru nebo obrázku (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Soubory obrázků (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "ZIP archivy (*.zip)|*.zip",
                    "Tvůrce přívěsku kurzoru", "Fyzika kotvy", "Název přívěsku", "Popis kurzoru", "Stránka autora", "URL ke stažení",
                    "Ukázkový přívěsek", "\r\nPopis přívěsku...\r\n\r\n", "Odkaz 1", "Odkaz 2", "Odkaz 3",
                    "Přetáhněte ICO / PNG", "Přetáhněte GIF / PNG", "Vybrat balíček kurzorů", "Vybrat obrázek {0}", "Vybrat texturu segmentu lana",
                    "Zde lze importovat pouze ZIP archivy.", "Balíček kurzorů se nepodařilo přečíst.", "V archivu nebyly nalezeny importovatelné kurzory .cur / .ani.",
                    "{0} přijímá pouze soubory ICO nebo PNG.", "Sloty kurzoru přijímají pouze GIF, PNG, CUR nebo ANI.",
                    "PicIcon přijímá pouze ICO, PNG nebo GIF.", "Textura lana přijímá pouze PNG nebo GIF.",
                    "Importovat lze pouze soubory GIF nebo PNG.", "Obrázek se nepodařilo načíst. Zkontrolujte, zda soubor není poškozen.",
                    "Referenční obrázek kurzoru se nepodařilo načíst. Tento soubor .cur / .ani nelze použít.", "Import reference kurzoru selhal", "Načtení presetu selhalo:", "Náhled selhal:", "Chyba náhledu",
                    "Loader přívěsku kurzoru", "Spustit na pozadí", "Zobrazit přívěsek", "Hlavní", "Konec",
                    "Chyba běhu", "Chyba spuštění", "Loader přívěsku narazil na chybu a zapsal log:\n{0}\n\n{1}",
                    "Loader přívěsku se nepodařilo spustit a zapsal log:\n{0}\n\n{1}",
                    "Autoři", "Seznam autorů", "Tipy tutoriálu byly resetovány.",
                    "Seznam autorů", "Plánování: BrineVan", "Programování: BrineVan", "Grafika: BrineVan", "Testování: dorralor", "Zvláštní poděkování:");
                return;
            }

            if (string.Equals(language, "hu-HU", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Bezárás", "Hiba", "Értesítés",
                    "Képfájlok (*.png;*.gif)|*.png;*.gif",
                    "Ikonfájlok (*.ico;*.png)|*.ico;*.png",
                    "Kurzor- vagy képfájlok (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Képfájlok (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "ZIP archívumok (*.zip)|*.zip",
                    "Kurzorfüggő készítő", "Rögzítési fizika", "Függő neve", "Kurzor leírása", "Szerző oldala", "Letöltési URL",
                    "Példa függő", "\r\nFüggő leírása...\r\n\r\n", "Link 1", "Link 2", "Link 3",
                    "ICO / PNG behúzása", "GIF / PNG behúzása", "Kurzorcsomag kiválasztása", "{0} kép kiválasztása", "Kötélszegmens textúra kiválasztása",
                    "Ide csak ZIP archívum importálható.", "Nem sikerült beolvasni a kurzorcsomagot.", "Nem található importálható .cur / .ani kurzor az archívumban.",
                    "{0} csak ICO vagy PNG fájlokat fogad.", "A kurzorslotok csak GIF, PNG, CUR vagy ANI fájlokat fogadnak.",
                    "A PicIcon csak ICO, PNG vagy GIF fájlokat fogad.", "A kötéltextúra csak PNG vagy GIF fájlokat fogad.",
                    "Csak GIF vagy PNG fájlok importálhatók.", "A kép betöltése sikertelen. Ellenőrizd, hogy a fájl nem sérült-e.",
                    "A kurzor referencia képe nem tölthető be. Ez a .cur / .ani fájl nem használható.", "Kurzor referencia importálása sikertelen", "Preset betöltése sikertelen:", "Előnézet sikertelen:", "Előnézeti hiba",
                    "Kurzorfüggő betöltő", "Futtatás háttérben", "Függő megjelenítése", "Fő", "Kilépés",
                    "Futási hiba", "Indítási hiba", "A függő betöltő hibát észlelt és naplót írt:\n{0}\n\n{1}",
                    "A függő betöltő nem indult el, és naplót írt:\n{0}\n\n{1}",
                    "Közreműködők", "Közreműködők listája", "Az oktatótippek vissza lettek állítva.",
                    "Közreműködők listája", "Tervezés: BrineVan", "Programozás: BrineVan", "Grafika: BrineVan", "Tesztelés: dorralor", "Külön köszönet:");
                return;
            }

            // Swedish, Danish, Norwegian and Finnish share one helper.
            if (string.Equals(language, "sv-SE", StringComparison.OrdinalIgnoreCase) || string.Equals(language, "da-DK", StringComparison.OrdinalIgnoreCase) || string.Equals(language, "nb-NO", StringComparison.OrdinalIgnoreCase) || string.Equals(language, "fi-FI", StringComparison.OrdinalIgnoreCase))
            {
                AddNordicLanguageTexts(language);
                return;
            }

            // Romanian, Greek, Bulgarian and Arabic share one helper.
            if (string.Equals(language, "ro-RO", StringComparison.OrdinalIgnoreCase) || string.Equals(language, "el-GR", StringComparison.OrdinalIgnoreCase) || string.Equals(language, "bg-BG", StringComparison.OrdinalIgnoreCase) || string.Equals(language, "ar-SA", StringComparison.OrdinalIgnoreCase))
            {
                AddRemainingLanguageTexts(language);
                return;
            }

            // Reached by en-US or any unlisted code. It writes the same English values the default
            // branch has just written.
            AddEnglishTexts();
        }

        /// <summary>
        /// Swedish and Finnish are matched explicitly. Any other code that reaches this helper from
        /// AddNeutralLanguageTexts, which means da-DK or nb-NO, receives the final Danish set.
        /// </summary>
        private static void AddNordicLanguageTexts(string language)
        {
            if (string.Equals(language, "sv-SE", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Stäng", "Fel", "Meddelande",
                    "Bildfiler (*.png;*.gif)|*.png;*.gif",
                    "Ikonfiler (*.ico;*.png)|*.ico;*.png",
                    "Pekar- eller bildfiler (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Bildfiler (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "ZIP-arkiv (*.zip)|*.zip",
                    "Muspekarhänge-redigerare", "Ankarfysik", "Hängets namn", "Pekarbeskrivning", "Skaparens sida", "Nedladdnings-URL",
                    "Exempelhänge", "\r\nBeskrivning av hänget...\r\n\r\n", "Länk 1", "Länk 2", "Länk 3",
                    "Släpp ICO / PNG", "Släpp GIF / PNG", "Välj pekarpaket", "Välj bild {0}", "Välj textur för repsegment",
                    "Endast ZIP-arkiv kan importeras här.", "Det gick inte att läsa pekarpaketet.", "Inga importerbara .cur / .ani-pekare hittades i arkivet.",
                    "{0} accepterar endast ICO- eller PNG-filer.", "Pekarslots accepterar endast GIF, PNG, CUR eller ANI.",
                    "PicIcon accepterar endast ICO, PNG eller GIF.", "Reptextur accepterar endast PNG eller GIF.",
                    "Endast GIF- eller PNG-filer kan importeras.", "Bilden kunde inte laddas. Kontrollera om filen är skadad.",
                    "Referensbilden för pekaren kunde inte laddas. Denna .cur / .ani-fil kan inte användas.", "Import av pekarreferens misslyckades", "Det gick inte att läsa preset:", "Förhandsvisning misslyckades:", "Förhandsvisningsfel",
                    "Muspekarhänge-laddare", "Kör i bakgrunden", "Visa hänge", "Huvud", "Avsluta",
                    "Körningsfel", "Startfel", "Hängeladdaren stötte på ett fel och skrev en logg:\n{0}\n\n{1}",
                    "Hängeladdaren kunde inte starta och skrev en logg:\n{0}\n\n{1}",
                    "Medverkande", "Medverkandelista", "Handlednings tips har återställts.",
                    "Medverkandelista", "Planering: BrineVan", "Programmering: BrineVan", "Grafik: BrineVan", "Test: dorralor", "Särskilt tack:");
                return;
            }

            if (string.Equals(language, "fi-FI", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Sulje", "Virhe", "Ilmoitus",
                    "Kuvatiedostot (*.png;*.gif)|*.png;*.gif",
                    "Kuvaketiedostot (*.ico;*.png)|*.ico;*.png",
                    "Kohdistin- tai kuvatiedostot (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Kuvatiedostot (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "ZIP-arkistot (*.zip)|*.zip",
                    "Kohdistinriipuksen tekijä", "Kiinnitysfysiikka", "Riipuksen nimi", "Kohdistimen kuvaus", "Tekijän sivu", "Lataus-URL",
                    "Esimerkkiriipus", "\r\nRiipuksen kuvaus...\r\n\r\n", "Linkki 1", "Linkki 2", "Linkki 3",
                    "Pudota ICO / PNG", "Pudota GIF / PNG", "Valitse kohdistinpaketti", "Valitse kuva {0}", "Valitse köysisegmentin tekstuuri",
                    "Tänne voi tuoda vain ZIP-arkistoja.", "Kohdistinpaketin lukeminen epäonnistui.", "Arkistosta ei löytynyt tuotavia .cur / .ani-kohdistimia.",
                    "{0} hyväksyy vain ICO- tai PNG-tiedostot.", "Kohdistinpaikat hyväksyvät vain GIF, PNG, CUR tai ANI.",
                    "PicIcon hyväksyy vain ICO, PNG tai GIF.", "Köysitekstuuri hyväksyy vain PNG tai GIF.",
                    "Vain GIF- tai PNG-tiedostoja voi tuoda.", "Kuvan lataus epäonnistui. Tarkista, ettei tiedosto ole vioittunut.",
                    "Kohdistimen viitekuvan lataus epäonnistui. Tätä .cur / .ani-tiedostoa ei voi käyttää.", "Kohdistinviitteen tuonti epäonnistui", "Presetin lataus epäonnistui:", "Esikatselu epäonnistui:", "Esikatseluvirhe",
                    "Kohdistinriipuksen lataaja", "Suorita taustalla", "Näytä riipus", "Pää", "Poistu",
                    "Ajonaikainen virhe", "Käynnistysvirhe", "Riipuksen lataaja kohtasi virheen ja kirjoitti lokin:\n{0}\n\n{1}",
                    "Riipuksen lataaja ei käynnistynyt ja kirjoitti lokin:\n{0}\n\n{1}",
                    "Tekijät", "Tekijäluettelo", "Ohjevihjeet on nollattu.",
                    "Tekijäluettelo", "Suunnittelu: BrineVan", "Ohjelmointi: BrineVan", "Grafiikka: BrineVan", "Testaus: dorralor", "Erityiskiitokset:");
                return;
            }

            // Runs for da-DK and also for nb-NO, so both get these strings. nb-NO still gets its
            // own agreement button text and tooltips from the later helpers.
            AddLanguageTexts(
                "Luk", "Fejl", "Meddelelse",
                "Billedfiler (*.png;*.gif)|*.png;*.gif",
                "Ikonfiler (*.ico;*.png)|*.ico;*.png",
                "Markør- eller billedfiler (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                "Billedfiler (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                "ZIP-arkiver (*.zip)|*.zip",
                "Markørvedhæng-maker", "Ankerfysik", "Vedhængsnavn", "Markørbeskrivelse", "Forfatterside", "Download-URL",
                "Eksempelvedhæng", "\r\nBeskrivelse af vedhæng...\r\n\r\n", "Link 1", "Link 2", "Link 3",
                "Slip ICO / PNG", "Slip GIF / PNG", "Vælg markørpakke", "Vælg billede {0}", "Vælg tekstur til rebsegment",
                "Kun ZIP-arkiver kan importeres her.", "Kunne ikke læse markørpakken.", "Ingen importerbare .cur / .ani-markører blev fundet i arkivet.",
                "{0} accepterer kun ICO- eller PNG-filer.", "Markørslots accepterer kun GIF, PNG, CUR eller ANI.",
                "PicIcon accepterer kun ICO, PNG eller GIF.", "Rebtekstur accepterer kun PNG eller GIF.",
                "Kun GIF- eller PNG-filer kan importeres.", "Billedet kunne ikke indlæses. Kontroller, om filen er beskadiget.",
                "Markørens referencebillede kunne ikke indlæses. Denne .cur / .ani-fil kan ikke bruges.", "Import af markørreference mislykkedes", "Kunne ikke indlæse preset:", "Forhåndsvisning mislykkedes:", "Forhåndsvisningsfejl",
                "Markørvedhæng-loader", "Kør i baggrunden", "Vis vedhæng", "Hoved", "Afslut",
                "Kørselsfejl", "Startfejl", "Vedhængsloaderen stødte på en fejl og skrev en log:\n{0}\n\n{1}",
                "Vedhængsloaderen kunne ikke starte og skrev en log:\n{0}\n\n{1}",
                "Credits", "Creditliste", "Tutorialtips er nulstillet.",
                "Creditliste", "Planlægning: BrineVan", "Programmering: BrineVan", "Grafik: BrineVan", "Test: dorralor", "Særlig tak:");
        }

        /// <summary>
        /// Romanian, Greek and Bulgarian are matched explicitly. Any other code that reaches this
        /// helper from AddNeutralLanguageTexts, which means ar-SA, receives the final Arabic set.
        /// </summary>
        private static void AddRemainingLanguageTexts(string language)
        {
            if (string.Equals(language, "ro-RO", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Închide", "Eroare", "Notificare",
                    "Fișiere imagine (*.png;*.gif)|*.png;*.gif",
                    "Fișiere pictogramă (*.ico;*.png)|*.ico;*.png",
                    "Fișiere cursor sau imagine (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Fișiere imagine (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "Arhive ZIP (*.zip)|*.zip",
                    "Creator pandantiv cursor", "Fizica ancorei", "Nume pandantiv", "Descriere cursor", "Pagina autorului", "URL descărcare",
                    "Pandantiv exemplu", "\r\nDescriere pandantiv...\r\n\r\n", "Link 1", "Link 2", "Link 3",
                    "Trage ICO / PNG", "Trage GIF / PNG", "Selectează pachet cursor", "Selectează imaginea {0}", "Selectează textura segmentului de frânghie",
                    "Aici pot fi importate doar arhive ZIP.", "Nu s-a putut citi pachetul de cursoare.", "Nu s-au găsit cursoare .cur / .ani importabile în arhivă.",
                    "{0} acceptă doar fișiere ICO sau PNG.", "Sloturile de cursor acceptă doar GIF, PNG, CUR sau ANI.",
                    "PicIcon acceptă doar ICO, PNG sau GIF.", "Textura frânghiei acceptă doar PNG sau GIF.",
                    "Pot fi importate doar fișiere GIF sau PNG.", "Imaginea nu a putut fi încărcată. Verifică dacă fișierul este corupt.",
                    "Imaginea de referință a cursorului nu a putut fi încărcată. Acest fișier .cur / .ani nu poate fi folosit.", "Importul referinței cursorului a eșuat", "Încărcarea presetului a eșuat:", "Previzualizarea a eșuat:", "Eroare previzualizare",
                    "Încărcător pandantiv cursor", "Rulează în fundal", "Arată pandantivul", "Principal", "Ieșire",
                    "Eroare runtime", "Eroare pornire", "Încărcătorul pandantivului a întâlnit o eroare și a scris un log:\n{0}\n\n{1}",
                    "Încărcătorul pandantivului nu a pornit și a scris un log:\n{0}\n\n{1}",
                    "Credite", "Lista creditelor", "Indiciile tutorialului au fost resetate.",
                    "Lista creditelor", "Planificare: BrineVan", "Programare: BrineVan", "Artă: BrineVan", "Testare: dorralor", "Mulțumiri speciale:");
                return;
            }

            if (string.Equals(language, "el-GR", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Κλείσιμο", "Σφάλμα", "Ειδοποίηση",
                    "Αρχεία εικόνας (*.png;*.gif)|*.png;*.gif",
                    "Αρχεία εικονιδίου (*.ico;*.png)|*.ico;*.png",
                    "Αρχεία δρομέα ή εικόνας (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Αρχεία εικόνας (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "Αρχεία ZIP (*.zip)|*.zip",
                    "Δημιουργός κρεμαστού δρομέα", "Φυσική άγκυρας", "Όνομα κρεμαστού", "Περιγραφή δρομέα", "Σελίδα δημιουργού", "URL λήψης",
                    "Παράδειγμα κρεμαστού", "\r\nΠεριγραφή κρεμαστού...\r\n\r\n", "Σύνδεσμος 1", "Σύνδεσμος 2", "Σύνδεσμος 3",
                    "Σύρε ICO / PNG", "Σύρε GIF / PNG", "Επιλογή πακέτου δρομέων", "Επιλογή εικόνας {0}", "Επιλογή υφής τμήματος σχοινιού",
                    "Εδώ μπορούν να εισαχθούν μόνο αρχεία ZIP.", "Αποτυχία ανάγνωσης πακέτου δρομέων.", "Δεν βρέθηκαν εισαγώγιμοι δρομείς .cur / .ani στο αρχείο.",
                    "Η περιοχή {0} δέχεται μόνο αρχεία ICO ή PNG.", "Οι θέσεις δρομέων δέχονται μόνο GIF, PNG, CUR ή ANI.",
                    "Το PicIcon δέχεται μόνο ICO, PNG ή GIF.", "Η υφή σχοινιού δέχεται μόνο PNG ή GIF.",
                    "Μπορούν να εισαχθούν μόνο αρχεία GIF ή PNG.", "Αποτυχία φόρτωσης εικόνας. Ελέγξτε αν το αρχείο είναι κατεστραμμένο.",
                    "Αποτυχία φόρτωσης εικόνας αναφοράς δρομέα. Αυτό το αρχείο .cur / .ani δεν μπορεί να χρησιμοποιηθεί.", "Αποτυχία εισαγωγής αναφοράς δρομέα", "Αποτυχία φόρτωσης preset:", "Αποτυχία προεπισκόπησης:", "Σφάλμα προεπισκόπησης",
                    "Φορτωτής κρεμαστού δρομέα", "Εκτέλεση στο παρασκήνιο", "Εμφάνιση κρεμαστού", "Κύριο", "Έξοδος",
                    "Σφάλμα εκτέλεσης", "Σφάλμα εκκίνησης", "Ο φορτωτής κρεμαστού αντιμετώπισε σφάλμα και έγραψε log:\n{0}\n\n{1}",
                    "Ο φορτωτής κρεμαστού απέτυχε να ξεκινήσει και έγραψε log:\n{0}\n\n{1}",
                    "Συντελεστές", "Λίστα συντελεστών", "Οι συμβουλές εκμάθησης επαναφέρθηκαν.",
                    "Λίστα συντελεστών", "Σχεδιασμός: BrineVan", "Προγραμματισμός: BrineVan", "Τέχνη: BrineVan", "Δοκιμές: dorralor", "Ιδιαίτερες ευχαριστίες:");
                return;
            }

            if (string.Equals(language, "bg-BG", StringComparison.OrdinalIgnoreCase))
            {
                AddLanguageTexts(
                    "Затвори", "Грешка", "Известие",
                    "Файлове с изображения (*.png;*.gif)|*.png;*.gif",
                    "Файлове с икони (*.ico;*.png)|*.ico;*.png",
                    "Файлове с курсор или изображение (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                    "Файлове с изображения (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                    "ZIP архиви (*.zip)|*.zip",
                    "Създател на висулка за курсор", "Физика на котвата", "Име на висулката", "Описание на курсора", "Страница на автора", "URL за изтегляне",
                    "Примерна висулка", "\r\nОписание на висулката...\r\n\r\n", "Връзка 1", "Връзка 2", "Връзка 3",
                    "Пуснете ICO / PNG", "Пуснете GIF / PNG", "Изберете пакет курсори", "Изберете изображение {0}", "Изберете текстура на сегмент от въже",
                    "Тук могат да се импортират само ZIP архиви.", "Неуспешно четене на пакета курсори.", "В архива не са намерени импортируеми .cur / .ani курсори.",
                    "Областта {0} приема само ICO или PNG файлове.", "Слотовете за курсор приемат само GIF, PNG, CUR или ANI.",
                    "PicIcon приема само ICO, PNG или GIF.", "Текстурата на въжето приема само PNG или GIF.",
                    "Могат да се импортират само GIF или PNG файлове.", "Неуспешно зареждане на изображението. Проверете дали файлът не е повреден.",
                    "Неуспешно зареждане на референтното изображение на курсора. Този .cur / .ani файл не може да се използва.", "Неуспешен импорт на референция на курсора", "Неуспешно зареждане на preset:", "Прегледът не бе успешен:", "Грешка в прегледа",
                    "Зареждач на висулка за курсор", "Работа във фон", "Покажи висулката", "Главно", "Изход",
                    "Грешка при изпълнение", "Грешка при стартиране", "Зареждачът на висулката срещна грешка и записа log:\n{0}\n\n{1}",
                    "Зареждачът на висулката не успя да стартира и записа log:\n{0}\n\n{1}",
                    "Кредити", "Списък с кредити", "Подсказките на урока са нулирани.",
                    "Списък с кредити", "Планиране: BrineVan", "Програмиране: BrineVan", "Арт: BrineVan", "Тест: dorralor", "Специални благодарности:");
                return;
            }

            // Reached by ar-SA.
            AddLanguageTexts(
                "إغلاق", "خطأ", "تنبيه",
                "ملفات الصور (*.png;*.gif)|*.png;*.gif",
                "ملفات الأيقونات (*.ico;*.png)|*.ico;*.png",
                "ملفات المؤشر أو الصور (*.cur;*.ani;*.png;*.gif)|*.cur;*.ani;*.png;*.gif",
                "ملفات الصور (*.ico;*.png;*.gif)|*.ico;*.png;*.gif",
                "أرشيف ZIP (*.zip)|*.zip",
                "صانع قلادة المؤشر", "فيزياء نقطة التعليق", "اسم القلادة", "وصف المؤشر", "صفحة المؤلف", "رابط التنزيل",
                "قلادة نموذجية", "\r\nوصف القلادة...\r\n\r\n", "رابط 1", "رابط 2", "رابط 3",
                "أسقط ICO / PNG", "أسقط GIF / PNG", "اختر حزمة المؤشرات", "اختر صورة {0}", "اختر نسيج جزء الحبل",
                "يمكن استيراد أرشيفات ZIP فقط هنا.", "فشل قراءة حزمة المؤشرات.", "لم يتم العثور على مؤشرات .cur / .ani قابلة للاستيراد في الأرشيف.",
                "تقبل المنطقة {0} ملفات ICO أو PNG فقط.", "تقبل خانات المؤشر GIF أو PNG أو CUR أو ANI فقط.",
                "يقبل PicIcon ملفات ICO أو PNG أو GIF فقط.", "يقبل نسيج الحبل PNG أو GIF فقط.",
                "يمكن استيراد ملفات GIF أو PNG فقط.", "فشل تحميل الصورة. تحقق من أن الملف غير تالف.",
                "فشل تحميل صورة مرجع المؤشر. لا يمكن استخدام ملف .cur / .ani هذا.", "فشل استيراد مرجع المؤشر", "فشل تحميل الإعداد المسبق:", "فشل المعاينة:", "خطأ في المعاينة",
                "محمّل قلادة المؤشر", "تشغيل في الخلفية", "إظهار القلادة", "الرئيسية", "خروج",
                "خطأ وقت التشغيل", "خطأ بدء التشغيل", "واجه محمّل القلادة خطأ وكتب سجلاً:\n{0}\n\n{1}",
                "فشل بدء محمّل القلادة وكتب سجلاً:\n{0}\n\n{1}",
                "الاعتمادات", "قائمة الاعتمادات", "تمت إعادة تعيين تلميحات الشرح.",
                "قائمة الاعتمادات", "التخطيط: BrineVan", "البرمجة: BrineVan", "الفن: BrineVan", "الاختبار: dorralor", "شكر خاص:");
        }

        /// <summary>
        /// Writes one language's strings into the table under fixed keys. The social link label,
        /// the export name and the credits tail are the same in every language. The background-run
        /// and show-pendant texts go to both the .zh and .en keys, and the credits body is
        /// assembled from six lines. Tooltips, the tray hint and the agreement button are set by
        /// other helpers.
        /// </summary>
        private static void AddLanguageTexts(
            string commonClose, string commonError, string commonWarning,
            string imageFileFilter, string iconFileFilter, string cursorImageFileFilter, string picIconFileFilter, string zipFileFilter,
            string makerWindowTitle, string animationLoop, string defaultWindowTitle, string defaultDescription, string authorLink, string downloadLink,
            string emptyWindowTitle, string emptyDescription, string emptyLink1, string emptyLink2, string emptyLink3,
            string slotIconHint, string slotImageHint, string selectCursorPack, string selectSlotImage, string selectRopeTexture,
            string zipOnly, string cursorPackReadFailed, string cursorPackEmpty,
            string iconSlotOnly, string cursorSlotOnly, string picIconSlotOnly, string ropeTextureOnly,
            string imageOnly, string imageLoadFailed, string cursorReferenceLoadFailed, string cursorReferenceLoadTitle, string presetLoadFailed, string previewFailed, string previewTitle,
            string loaderWindowTitle, string backgroundRun, string showPendant, string menuMain, string menuExit,
            string runtimeErrorTitle, string startupErrorTitle, string runtimeError, string startupError,
            string productionWindowTitle, string productionTitle, string tutorialReset,
            string creditsTitle, string planningLine, string programmingLine, string artLine, string testingLine, string thanksLine)
        {
            texts["common.close"] = commonClose;
            texts["common.error"] = commonError;
            texts["common.warning"] = commonWarning;
            texts["common.imageFileFilter"] = imageFileFilter;
            texts["common.iconFileFilter"] = iconFileFilter;
            texts["common.cursorImageFileFilter"] = cursorImageFileFilter;
            texts["common.picIconFileFilter"] = picIconFileFilter;
            texts["common.zipFileFilter"] = zipFileFilter;

            texts["maker.windowTitle"] = makerWindowTitle;
            // AddLocalizedTexts and ApplyRuntimeTextFixups always replace this entry afterwards,
            // so the value passed here never reaches the UI.
            texts["maker.animationLoop"] = animationLoop;
            texts["maker.default.windowTitle"] = defaultWindowTitle;
            texts["maker.default.description"] = defaultDescription;
            texts["maker.default.authorLink"] = authorLink;
            // This link label is the same in every language.
            texts["maker.default.xLink"] = "X / Twitter";
            texts["maker.default.downloadLink"] = downloadLink;
            texts["maker.default.emptyExportName"] = "CPLoader.exe";
            texts["maker.default.emptyWindowTitle"] = emptyWindowTitle;
            texts["maker.default.emptyDescription"] = emptyDescription;
            texts["maker.default.emptyLink1"] = emptyLink1;
            texts["maker.default.emptyLink2"] = emptyLink2;
            texts["maker.default.emptyLink3"] = emptyLink3;
            texts["maker.slot.iconHint"] = slotIconHint;
            texts["maker.slot.imageHint"] = slotImageHint;
            texts["maker.dialog.selectCursorPack"] = selectCursorPack;
            texts["maker.dialog.selectSlotImage"] = selectSlotImage;
            texts["maker.dialog.selectRopeTexture"] = selectRopeTexture;
            texts["maker.error.zipOnly"] = zipOnly;
            texts["maker.error.cursorPackReadFailed"] = cursorPackReadFailed;
            texts["maker.error.cursorPackEmpty"] = cursorPackEmpty;
            texts["maker.error.iconSlotOnly"] = iconSlotOnly;
            texts["maker.error.cursorSlotOnly"] = cursorSlotOnly;
            texts["maker.error.picIconSlotOnly"] = picIconSlotOnly;
            texts["maker.error.ropeTextureOnly"] = ropeTextureOnly;
            texts["maker.error.imageOnly"] = imageOnly;
            texts["maker.error.imageLoadFailed"] = imageLoadFailed;
            texts["maker.error.cursorReferenceLoadFailed"] = cursorReferenceLoadFailed;
            texts["maker.error.cursorReferenceLoadTitle"] = cursorReferenceLoadTitle;
            texts["maker.error.presetLoadFailed"] = presetLoadFailed;
            texts["maker.error.previewFailed"] = previewFailed;
            texts["maker.error.previewTitle"] = previewTitle;

            texts["loader.windowTitle"] = loaderWindowTitle;
            // Both keys get one value, so ApplyForm1, which reads the .zh key, shows the localized
            // text.
            texts["loader.backgroundRun.zh"] = backgroundRun;
            texts["loader.backgroundRun.en"] = backgroundRun;
            texts["loader.showPendant.zh"] = showPendant;
            texts["loader.showPendant.en"] = showPendant;
            texts["loader.menu.main"] = menuMain;
            texts["loader.menu.exit"] = menuExit;
            texts["loader.runtimeErrorTitle"] = runtimeErrorTitle;
            texts["loader.startupErrorTitle"] = startupErrorTitle;
            texts["loader.runtimeError"] = runtimeError;
            texts["loader.startupError"] = startupError;

            texts["production.windowTitle"] = productionWindowTitle;
            texts["production.title"] = productionTitle;
            texts["production.tutorialReset"] = tutorialReset;
            // The credits title comes first, followed by a blank line and five lines. Everything
            // after thanksLine is fixed text shared by every language: the community credit, the
            // font credit and its license. For de-DE the text begins with "Mitwirkende", two line
            // breaks, then the planning line.
            texts["production.content"] =
                creditsTitle + "\r\n\r\n" +
                planningLine + "\r\n" +
                programmingLine + "\r\n" +
                artLine + "\r\n" +
                testingLine + "\r\n" +
                thanksLine + "\r\nMoon Pixel Community https://moonpx.art/\r\n\r\n\r\n\r\nFont: Fusion Pixel Font\r\nAuthor: TakWolf\r\nLicense: OFL-1.1\r\nhttps://github.com/TakWolf/fusion-pixel-font/blob/master/LICENSE-OFL";
        }

        /// <summary>
        /// Resets the image overrides and overlays text from language files. When language.txt was
        /// found, only &lt;code&gt;.txt in that folder's lang directory is read. Otherwise every
        /// save folder's lang/&lt;code&gt;.txt is read in GetSaveFolders order, and a key defined
        /// in several files keeps the last file's value. Exceptions are swallowed, which leaves the
        /// built-ins in place.
        /// </summary>
        private static void LoadExternalTexts(string language)
        {
            try
            {
                // Cleared here so that the override maps reflect only the files read below.
                imageOverrides.Clear();
                imageOverrideFolders.Clear();
                if (!string.IsNullOrWhiteSpace(activeLanguageFolder))
                {
                    // Reads just the file for the current language, for example
                    // save/lang/de-DE.txt, and then stops.
                    LoadExternalTextFile(Path.Combine(activeLanguageFolder, language + ".txt"));
                    return;
                }

                // No language.txt was found, so the file for this language is read from each save
                // folder in turn.
                string[] languageFolders = GetLanguageFolders();
                foreach (string languageFolder in languageFolders)
                {
                    LoadExternalTextFile(Path.Combine(languageFolder, language + ".txt"));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Final overrides, applied after the external files. The Chinese test is a zh prefix, so
        /// zh-TW also gets the Simplified Chinese forms of the cursor-pack messages. Every other
        /// language gets English for them.
        /// </summary>
        private static void ApplyRuntimeTextFixups(string language)
        {
            texts["maker.animationLoop"] = GetAnimationLoopText(language);
            texts["loader.backgroundRunHint"] = GetBackgroundRunHintText(language);
            texts["production.userAgreement"] = GetUserAgreementButtonText(language);
            bool chinese = language != null && language.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
            // These loader cursor keys are set only here and not by any built-in layer.
            // CreateDefaultTextsForLanguage therefore never includes them, and generated language
            // files do not list them.
            texts["loader.installCursorPack"] = chinese ? "安装光标包" : "Install cursor pack";
            texts["loader.applyCursorPack"] = chinese ? "应用光标" : "Apply cursor";
            texts["loader.restoreDefaultCursor"] = chinese ? "恢复默认" : "Restore default";
            // {0} is filled through Format with the value shown as the cursor size in pixels.
            texts["loader.cursorPackInstallSuccess"] = chinese ? "光标已应用，大小为 {0}px。" : "Cursor applied at {0}px.";
            texts["loader.cursorPackInstallFailedTitle"] = chinese ? "应用光标失败" : "Apply Cursor Failed";
            texts["loader.cursorPackInstallMissing"] = chinese ? "加载器中没有找到内置光标包。" : "No embedded cursor pack was found in this loader.";
            texts["loader.cursorPackInstallEmpty"] = chinese ? "内置光标包里没有找到可安装的 .cur / .ani 文件。" : "No installable .cur / .ani files were found in the embedded cursor pack.";
            texts["loader.cursorPackInstallRegistryFailed"] = chinese ? "无法写入 Windows 光标方案。" : "Failed to write the Windows cursor scheme.";
            texts["loader.cursorSizeRegistryFailed"] = chinese ? "无法写入 Windows 光标大小。" : "Failed to write the Windows cursor size.";
            texts["loader.cursorRestoreSuccess"] = chinese ? "已恢复默认光标大小和样式。" : "Default cursor size and style restored.";
            texts["loader.cursorRestoreFailedTitle"] = chinese ? "恢复默认光标失败" : "Restore Default Cursor Failed";
            texts["loader.cursorAutoRepairFailedTitle"] = chinese ? "自动修复设置失败" : "Cursor Repair Setup Failed";
            texts["loader.cursorAutoRepairRegistryFailed"] = chinese ? "无法写入 Windows 启动项。" : "Failed to update the Windows startup entry.";
        }

        /// <summary>
        /// Matched on the lowercased code. "nb-no" is not listed here, so it falls back to English.
        /// </summary>
        private static string GetBackgroundRunHintText(string language)
        {
            // The code is trimmed and lowercased first, so every case label below is lowercase.
            string normalized = (language ?? "").Trim().ToLowerInvariant();
            switch (normalized)
            {
                case "zh-cn": return "隐藏在任务托盘";
                case "zh-tw": return "隱藏在工作列通知區";
                case "ru-ru": return "Скрыть в системном трее";
                case "ja-jp": return "通知領域に隠す";
                case "ko-kr": return "시스템 트레이에 숨김";
                case "fr-fr": return "Masquer dans la zone de notification";
                case "it-it": return "Nascosto nell'area di notifica";
                case "de-de": return "Im Infobereich ausblenden";
                case "es-es":
                case "es-419": return "Ocultar en la bandeja del sistema";
                case "pt-br":
                case "pt-pt": return "Ocultar na bandeja do sistema";
                case "nl-nl": return "Verbergen in het systeemvak";
                case "pl-pl": return "Ukryj w zasobniku systemowym";
                case "tr-tr": return "Sistem tepsisinde gizle";
                case "uk-ua": return "Приховати в системному треї";
                case "vi-vn": return "Ẩn trong khay hệ thống";
                case "th-th": return "ซ่อนในถาดระบบ";
                case "ar-sa": return "إخفاء في علبة النظام";
                case "id-id": return "Sembunyikan di baki sistem";
                case "sv-se": return "Dölj i systemfältet";
                case "da-dk": return "Skjul i systembakken";
                case "fi-fi": return "Piilota ilmaisinalueelle";
                case "cs-cz": return "Skrýt v oznamovací oblasti";
                case "ro-ro": return "Ascunde în zona de notificare";
                case "bg-bg": return "Скриване в системната област";
                case "el-gr": return "Απόκρυψη στην περιοχή ειδοποιήσεων";
                case "hu-hu": return "Elrejtés az értesítési területen";
                default: return "Hidden in the system tray";
            }
        }

        /// <summary>
        /// Only zh-CN, zh-TW, ru-RU, ja-JP and ko-KR get their own label. Every other code shows
        /// "Loop animation", including languages that pass a translated label to AddLanguageTexts.
        /// </summary>
        private static string GetAnimationLoopText(string language)
        {
            if (string.Equals(language, DefaultLanguage, StringComparison.OrdinalIgnoreCase))
            {
                return "循环动画";
            }
            if (string.Equals(language, "zh-TW", StringComparison.OrdinalIgnoreCase))
            {
                return "循環動畫";
            }
            if (string.Equals(language, "ru-RU", StringComparison.OrdinalIgnoreCase))
            {
                return "Зациклить анимацию";
            }
            if (string.Equals(language, "ja-JP", StringComparison.OrdinalIgnoreCase))
            {
                return "アニメーションをループ";
            }
            if (string.Equals(language, "ko-KR", StringComparison.OrdinalIgnoreCase))
            {
                return "애니메이션 반복";
            }

            return "Loop animation";
        }

        /// <summary>
        /// Matches normalized codes exactly, ignoring case, and returns "Agreement" for anything
        /// else, including en-US. ru-RU and bg-BG return the same word.
        /// </summary>
        private static string GetUserAgreementButtonText(string language)
        {
            if (string.Equals(language, DefaultLanguage, StringComparison.OrdinalIgnoreCase))
            {
                return "用户协议";
            }
            if (string.Equals(language, "zh-TW", StringComparison.OrdinalIgnoreCase))
            {
                return "用戶協議";
            }
            if (string.Equals(language, "ja-JP", StringComparison.OrdinalIgnoreCase))
            {
                return "利用規約";
            }
            if (string.Equals(language, "ko-KR", StringComparison.OrdinalIgnoreCase))
            {
                return "이용약관";
            }
            if (string.Equals(language, "ru-RU", StringComparison.OrdinalIgnoreCase))
            {
                return "Условия";
            }
            if (string.Equals(language, "es-ES", StringComparison.OrdinalIgnoreCase) || string.Equals(language, "es-419", StringComparison.OrdinalIgnoreCase))
            {
                return "Acuerdo";
            }
            if (string.Equals(language, "pt-BR", StringComparison.OrdinalIgnoreCase))
            {
                return "Termos";
            }
            if (string.Equals(language, "de-DE", StringComparison.OrdinalIgnoreCase))
            {
                return "AGB";
            }
            if (string.Equals(language, "fr-FR", StringComparison.OrdinalIgnoreCase))
            {
                return "Accord";
            }
            if (string.Equals(language, "pl-PL", StringComparison.OrdinalIgnoreCase))
            {
                return "Umowa";
            }
            if (string.Equals(language, "tr-TR", StringComparison.OrdinalIgnoreCase))
            {
                return "Sözleşme";
            }
            if (string.Equals(language, "it-IT", StringComparison.OrdinalIgnoreCase))
            {
                return "Accordo";
            }
            if (string.Equals(language, "th-TH", StringComparison.OrdinalIgnoreCase))
            {
                return "ข้อตกลง";
            }
            if (string.Equals(language, "uk-UA", StringComparison.OrdinalIgnoreCase))
            {
                return "Угода";
            }
            if (string.Equals(language, "id-ID", StringComparison.OrdinalIgnoreCase))
            {
                return "Perjanjian";
            }
            if (string.Equals(language, "vi-VN", StringComparison.OrdinalIgnoreCase))
            {
                return "Thỏa thuận";
            }
            if (string.Equals(language, "nl-NL", StringComparison.OrdinalIgnoreCase))
            {
                return "Akkoord";
            }
            if (string.Equals(language, "cs-CZ", StringComparison.OrdinalIgnoreCase))
            {
                return "Dohoda";
            }
            if (string.Equals(language, "hu-HU", StringComparison.OrdinalIgnoreCase))
            {
                return "Megállap.";
            }
            if (string.Equals(language, "sv-SE", StringComparison.OrdinalIgnoreCase))
            {
                return "Avtal";
            }
            if (string.Equals(language, "fi-FI", StringComparison.OrdinalIgnoreCase))
            {
                return "Sopimus";
            }
            if (string.Equals(language, "da-DK", StringComparison.OrdinalIgnoreCase))
            {
                return "Aftale";
            }
            if (string.Equals(language, "nb-NO", StringComparison.OrdinalIgnoreCase))
            {
                return "Avtale";
            }
            if (string.Equals(language, "ro-RO", StringComparison.OrdinalIgnoreCase))
            {
                return "Acord";
            }
            if (string.Equals(language, "el-GR", StringComparison.OrdinalIgnoreCase))
            {
                return "Συμφωνία";
            }
            if (string.Equals(language, "bg-BG", StringComparison.OrdinalIgnoreCase))
            {
                return "Условия";
            }
            if (string.Equals(language, "ar-SA", StringComparison.OrdinalIgnoreCase))
            {
                return "الاتفاقية";
            }

            return "Agreement";
        }

        /// <summary>
        /// Turns the folder of a language file back into its save folder, so ".../save/lang" gives
        /// ".../save". A folder not named lang, a blank path or a path that throws gives an empty
        /// string, and AddSaveFolder ignores empty strings.
        /// </summary>
        private static string GetSaveFolderFromLanguageFolder(string languageFolder)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(languageFolder))
                {
                    return "";
                }

                DirectoryInfo info = new DirectoryInfo(languageFolder);
                if (string.Equals(info.Name, "lang", StringComparison.OrdinalIgnoreCase) && info.Parent != null)
                {
                    return info.Parent.FullName;
                }
            }
            catch
            {
            }

            return "";
        }

        /// <summary>
        /// Parses one key=value file into the table. Lines that are blank or start with # are
        /// skipped, and the first = splits the key from the value, so values may contain =. A
        /// missing file is skipped and exceptions are swallowed.
        /// </summary>
        private static void LoadExternalTextFile(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                {
                    return;
                }

                // Remembered so that relative image paths in this file resolve against the file's
                // own folder.
                string sourceFolder = Path.GetDirectoryName(path) ?? "";
                string[] lines = File.ReadAllLines(path, Encoding.UTF8);
                foreach (string rawLine in lines)
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    int eq = line.IndexOf('=');
                    // eq is 0 for a line like "=x" and -1 when there is no =. Both are skipped
                    // because they have no key.
                    if (eq <= 0)
                    {
                        continue;
                    }

                    string key = line.Substring(0, eq).Trim();
                    string value = line.Substring(eq + 1).Trim();
                    // image.* entries are kept apart from text because their value names a
                    // resource or a path. It is stored raw, with surrounding quotes removed and no
                    // escape decoding. For example, image.TipPic1="TipPic1.png" stores TipPic1
                    // mapped to TipPic1.png.
                    if (key.StartsWith("image.", StringComparison.OrdinalIgnoreCase))
                    {
                        string imageKey = key.Substring("image.".Length).Trim();
                        if (imageKey.Length > 0)
                        {
                            imageOverrides[imageKey] = value.Trim().Trim('"');
                            imageOverrideFolders[imageKey] = sourceFolder;
                        }
                    }
                    else if (key.Length > 0)
                    {
                        // Text values are unescaped, so \r\n written in the file becomes a real
                        // line break.
                        texts[key] = DecodeValue(value);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Prepares every save folder. It creates the folder, makes sure language.txt exists,
        /// removes the older lang/language.txt, creates the lang and picture folders, and creates
        /// or updates one file per supported language. An exception that reaches this level stops
        /// the loop for all remaining folders and is swallowed.
        /// </summary>
        private static void EnsureLanguageFiles()
        {
            try
            {
                string[] saveFolders = GetSaveFolders();
                foreach (string saveFolder in saveFolders)
                {
                    Directory.CreateDirectory(saveFolder);
                    string languagePath = Path.Combine(saveFolder, "language.txt");
                    string legacyPath = Path.Combine(saveFolder, "lang", "language.txt");
                    if (!File.Exists(languagePath))
                    {
                        if (File.Exists(legacyPath))
                        {
                            try
                            {
                                File.Copy(legacyPath, languagePath, false);
                            }
                            catch
                            {
                                // If the copy fails, the detected language is written instead.
                                File.WriteAllText(languagePath, currentLanguage + Environment.NewLine, Encoding.UTF8);
                            }
                        }
                        else
                        {
                            // Writing the detected code fixes the language for later runs. On the
                            // next start TryReadLanguageOverride finds this file, so the Windows
                            // UI language is no longer consulted. A first run under fr-FR writes
                            // fr-FR, and later switching Windows to German keeps French until this
                            // file is edited.
                            File.WriteAllText(languagePath, currentLanguage + Environment.NewLine, Encoding.UTF8);
                        }
                    }

                    // Deleted after the copy attempt, whether the copy succeeded or the fallback
                    // write ran, so only save/language.txt remains as the setting.
                    RemoveLegacyLanguageConfig(legacyPath);
                    string langFolder = Path.Combine(saveFolder, "lang");
                    Directory.CreateDirectory(langFolder);
                    if (!loaderMode)
                    {
                        EnsureLocalizedImageFolders(saveFolder);
                    }
                    // Files are generated for every supported language, not only the current one.
                    // The header written into them tells the user to change save/language.txt to
                    // one of these codes.
                    for (int i = 0; i < SupportedLanguages.Length; i++)
                    {
                        string language = SupportedLanguages[i];
                        EnsureLanguageFile(Path.Combine(langFolder, language + ".txt"), language);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Deletes the file if it exists. Any failure, for example a read-only file, is ignored.
        /// </summary>
        private static void RemoveLegacyLanguageConfig(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// An existing file is only updated in place. A missing file is written from scratch with a
        /// comment header, that language's built-in defaults and the image section.
        /// </summary>
        private static void EnsureLanguageFile(string path, string language)
        {
            if (File.Exists(path))
            {
                EnsureLanguageFileKeys(path, language);
                return;
            }

            // Copy of the live table, restored after the write. Generating files for other
            // languages therefore leaves the current language's strings in place.
            Dictionary<string, string> current = new Dictionary<string, string>(texts, StringComparer.OrdinalIgnoreCase);
            // Contains only the three built-in layers. External overlays and the
            // ApplyRuntimeTextFixups keys are not included.
            Dictionary<string, string> defaults = CreateDefaultTextsForLanguage(language);
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("# SimpleCursorPendantMaker language file");
            builder.AppendLine("# Change save/language.txt to one of the generated language codes, then restart the app.");
            builder.AppendLine("# Format: key=value. Use \\r\\n for line breaks.");
            builder.AppendLine("# Image keys can be empty for built-in defaults, a resource name, or a path under save/lang_pic.");
            builder.AppendLine();
            foreach (KeyValuePair<string, string> pair in defaults)
            {
                // Each value is escaped so that multi-line text stays on one line of the file.
                builder.AppendLine(pair.Key + "=" + EncodeValue(pair.Value));
            }

            // The image entries follow the text keys. A freshly generated file therefore already
            // holds every key that EnsureLanguageFileKeys would append.
            AppendImageReferenceSection(builder, language);
            File.WriteAllText(path, builder.ToString(), Encoding.UTF8);
            // Clearing and refilling from the snapshot restores exactly the entries the table held
            // before this method ran.
            texts.Clear();
            foreach (KeyValuePair<string, string> pair in current)
            {
                texts[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// Brings an existing language file up to date while keeping user edits. It appends missing
        /// keys, replaces values still equal to the generated English or Chinese text, fills empty
        /// image entries, forces the loop label, refreshes an unedited credits text and appends
        /// missing image keys. The file is rewritten only when a step changed its text, and
        /// exceptions are swallowed.
        /// </summary>
        private static void EnsureLanguageFileKeys(string path, string language)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                {
                    return;
                }

                Dictionary<string, string> defaults = CreateDefaultTextsForLanguage(language);
                // The English and Chinese defaults are built as well, so that later steps can
                // recognise values generated in another language and never edited.
                Dictionary<string, string> englishDefaults = CreateDefaultTextsForLanguage("en-US");
                Dictionary<string, string> chineseDefaults = CreateDefaultTextsForLanguage(DefaultLanguage);
                string content = File.ReadAllText(path, Encoding.UTF8);
                bool changed = false;
                foreach (KeyValuePair<string, string> pair in defaults)
                {
                    // Key presence ignores case and comment lines, the same way
                    // LoadExternalTextFile reads the file.
                    if (!LanguageFileContainsKey(content, pair.Key))
                    {
                        // Makes sure the appended entry starts on its own line when the file does
                        // not end with a newline.
                        if (!content.EndsWith(Environment.NewLine, StringComparison.Ordinal))
                        {
                            content += Environment.NewLine;
                        }
                        // A missing key is appended with the language's own default text, escaped.
                        content += pair.Key + "=" + EncodeValue(pair.Value) + Environment.NewLine;
                        changed = true;
                    }
                }
                // Each update helper returns its input unchanged when there is nothing to do, so
                // an ordinal comparison is enough to detect a change.
                string updated = UpdateGeneratedLanguageDefaults(content, defaults, englishDefaults, chineseDefaults);
                if (!string.Equals(updated, content, StringComparison.Ordinal))
                {
                    content = updated;
                    changed = true;
                }
                // Runs before the missing image keys are appended below, so only image entries
                // already in the file and left empty are filled here.
                updated = UpdateImageDefaults(content, language);
                if (!string.Equals(updated, content, StringComparison.Ordinal))
                {
                    content = updated;
                    changed = true;
                }
                // Sets the loop label to GetAnimationLoopText's value even if the user edited it.
                // ApplyRuntimeTextFixups also forces the same value at runtime.
                updated = UpdateAnimationLoopDefault(content, language);
                if (!string.Equals(updated, content, StringComparison.Ordinal))
                {
                    content = updated;
                    changed = true;
                }

                // Replaces the credits only when they still match a generated default.
                // UpdateProductionListCredit describes the test.
                updated = UpdateProductionListCredit(content, defaults, englishDefaults, chineseDefaults);
                if (!string.Equals(updated, content, StringComparison.Ordinal))
                {
                    content = updated;
                    changed = true;
                }

                // Appends any localized image key the file lacks, pointing at the language's
                // default reference.
                for (int i = 0; i < LocalizedImageKeys.Length; i++)
                {
                    string imageKey = "image." + LocalizedImageKeys[i];
                    if (!LanguageFileContainsKey(content, imageKey))
                    {
                        if (!content.EndsWith(Environment.NewLine, StringComparison.Ordinal))
                        {
                            content += Environment.NewLine;
                        }
                        content += imageKey + "=" + GetDefaultImageReference(LocalizedImageKeys[i], language) + Environment.NewLine;
                        changed = true;
                    }
                }

                // Files with no changes are not rewritten, so their contents and timestamps stay
                // as they were.
                if (changed)
                {
                    File.WriteAllText(path, content, Encoding.UTF8);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the value of the first maker.animationLoop line to the desired text, keeping
        /// everything up to and including its = as written. If the value already matches, the
        /// content is returned unchanged. If no such line exists, one is appended. Line endings
        /// become Environment.NewLine only when a line is replaced.
        /// </summary>
        private static string UpdateAnimationLoopDefault(string content, string language)
        {
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }

            string desired = GetAnimationLoopText(language);
            // Splitting on every line-ending style lets the scan handle files saved with \r\n, \n
            // or a lone \r.
            string[] lines = content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string raw = lines[i];
                string trimmed = raw.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                int eq = raw.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }

                string key = raw.Substring(0, eq).Trim();
                if (!string.Equals(key, "maker.animationLoop", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // The stored value is escaped, so it is decoded before being compared with the
                // plain desired text.
                string value = DecodeValue(raw.Substring(eq + 1).Trim());
                if (string.Equals(value, desired, StringComparison.Ordinal))
                {
                    return content;
                }

                // Only the first matching line is rewritten, and any later duplicates stay as they
                // are.
                lines[i] = raw.Substring(0, eq + 1) + EncodeValue(desired);
                return string.Join(Environment.NewLine, lines);
            }

            // No loop line was found, so one is added at the end on its own line.
            if (!content.EndsWith(Environment.NewLine, StringComparison.Ordinal))
            {
                content += Environment.NewLine;
            }
            return content + "maker.animationLoop=" + EncodeValue(desired) + Environment.NewLine;
        }

        /// <summary>
        /// Replaces the production.content line with the language's full default only when the
        /// current value looks generated. That means it does not already contain the community
        /// credit host, and it equals the language, English or Chinese default once that credit
        /// line is stripped from them. Edited credits are left alone, and a file without the key is
        /// returned unchanged.
        /// </summary>
        private static string UpdateProductionListCredit(string content, Dictionary<string, string> defaults, Dictionary<string, string> englishDefaults, Dictionary<string, string> chineseDefaults)
        {
            if (string.IsNullOrEmpty(content) || defaults == null)
            {
                return content;
            }

            string desiredRaw;
            if (!defaults.TryGetValue("production.content", out desiredRaw) || string.IsNullOrWhiteSpace(desiredRaw))
            {
                return content;
            }

            // The three comparison values have the community credit line removed. The replacement
            // written below is desiredRaw, which still contains it.
            string desired = RemoveMoonPixelCredit(desiredRaw);
            string englishDefault = "";
            string chineseDefault = "";
            string englishRaw;
            if (englishDefaults != null && englishDefaults.TryGetValue("production.content", out englishRaw))
            {
                englishDefault = RemoveMoonPixelCredit(englishRaw);
            }
            string chineseRaw;
            if (chineseDefaults != null && chineseDefaults.TryGetValue("production.content", out chineseRaw))
            {
                chineseDefault = RemoveMoonPixelCredit(chineseRaw);
            }

            string[] lines = content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string raw = lines[i];
                string trimmed = raw.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                int eq = raw.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }

                string key = raw.Substring(0, eq).Trim();
                if (!string.Equals(key, "production.content", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string value = DecodeValue(raw.Substring(eq + 1).Trim());
                // A value that already carries the credit is left unchanged, so this step does not
                // rewrite the line on every start.
                if (value.IndexOf("moonpx.art", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return content;
                }

                // Any other value is treated as user text and kept.
                if (!string.Equals(value, desired, StringComparison.Ordinal) &&
                    !string.Equals(value, englishDefault, StringComparison.Ordinal) &&
                    !string.Equals(value, chineseDefault, StringComparison.Ordinal))
                {
                    return content;
                }

                // For example, a fr-FR file whose credits equal the English default without the
                // community line gets the full French default, credit line included.
                lines[i] = raw.Substring(0, eq + 1) + EncodeValue(desiredRaw);
                return string.Join(Environment.NewLine, lines);
            }

            return content;
        }

        /// <summary>
        /// Removes the community credit line in each of the three spellings the defaults may
        /// contain. Line endings are first normalized to \n so that the patterns, which end in \n,
        /// match, and are then turned back into \r\n. The output therefore uses \r\n even if the
        /// input used a lone \r.
        /// </summary>
        private static string RemoveMoonPixelCredit(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }

            string result = value.Replace("\r\n", "\n").Replace('\r', '\n');
            result = result.Replace("月球像素社区 https://moonpx.art/\n", "");
            result = result.Replace("月球像素社区https://moonpx.art/\n", "");
            result = result.Replace("Moon Pixel Community https://moonpx.art/\n", "");
            return result.Replace("\n", "\r\n");
        }

        /// <summary>
        /// Creates save/lang_pic with one subfolder per supported language. It then exports the
        /// built-in pictures as PNG files into the zh-CN, en-US and ru-RU subfolders. Files already
        /// present are never overwritten, so a picture replaced in one of these folders is kept
        /// across starts.
        /// </summary>
        private static void EnsureLocalizedImageFolders(string saveFolder)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(saveFolder))
                {
                    return;
                }

                string picFolder = Path.Combine(saveFolder, "lang_pic");
                Directory.CreateDirectory(picFolder);
                for (int i = 0; i < SupportedLanguages.Length; i++)
                {
                    Directory.CreateDirectory(Path.Combine(picFolder, SupportedLanguages[i]));
                }

                // With english set to false, only the plain resources are used. The generated file
                // header calls these the Chinese built-ins.
                ExportDefaultLocalizedImages(Path.Combine(picFolder, DefaultLanguage), false);
                // The English and Russian folders receive only pictures that exist as _en or _ru
                // resources. The other language folders stay empty.
                ExportDefaultEnglishImages(Path.Combine(picFolder, "en-US"));
                ExportDefaultRussianImages(Path.Combine(picFolder, "ru-RU"));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Exports one PNG per localized image key into folder, skipping keys whose file already
        /// exists or whose resource is missing. With english set, the _en resource is tried first
        /// and the plain one is the fallback.
        /// </summary>
        private static void ExportDefaultLocalizedImages(string folder, bool english)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(folder))
                {
                    return;
                }

                Directory.CreateDirectory(folder);
                for (int i = 0; i < LocalizedImageKeys.Length; i++)
                {
                    string key = LocalizedImageKeys[i];
                    string path = Path.Combine(folder, key + ".png");
                    if (File.Exists(path))
                    {
                        continue;
                    }

                    Image image = null;
                    if (english)
                    {
                        image = LoadResourceImage(key + "_en");
                    }
                    if (image == null)
                    {
                        image = LoadResourceImage(key);
                    }
                    if (image != null)
                    {
                        // The resource copy is disposed after saving. Later lookups read the PNG
                        // file.
                        using (image)
                        {
                            image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Exports only _en resources, so a key without one gets no file. With english set,
        /// ExportDefaultLocalizedImages would instead fall back to the plain picture.
        /// </summary>
        private static void ExportDefaultEnglishImages(string folder)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(folder))
                {
                    return;
                }

                Directory.CreateDirectory(folder);
                for (int i = 0; i < LocalizedImageKeys.Length; i++)
                {
                    string key = LocalizedImageKeys[i];
                    string path = Path.Combine(folder, key + ".png");
                    if (File.Exists(path))
                    {
                        continue;
                    }

                    Image image = LoadResourceImage(key + "_en");
                    if (image != null)
                    {
                        using (image)
                        {
                            image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works like the English export but uses _ru resources, again with no fallback.
        /// </summary>
        private static void ExportDefaultRussianImages(string folder)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(folder))
                {
                    return;
                }

                Directory.CreateDirectory(folder);
                for (int i = 0; i < LocalizedImageKeys.Length; i++)
                {
                    string key = LocalizedImageKeys[i];
                    string path = Path.Combine(folder, key + ".png");
                    if (File.Exists(path))
                    {
                        continue;
                    }

                    Image image = LoadResourceImage(key + "_ru");
                    if (image != null)
                    {
                        using (image)
                        {
                            image.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the built-in table for any language by rebuilding the shared table with the same
        /// three layers LoadBuiltInTexts uses. While it runs, texts holds the requested language.
        /// The saved copy is put back before it returns, so callers see the live table unchanged.
        /// </summary>
        private static Dictionary<string, string> CreateDefaultTextsForLanguage(string language)
        {
            Dictionary<string, string> saved = new Dictionary<string, string>(texts, StringComparer.OrdinalIgnoreCase);
            texts.Clear();
            AddChineseTexts();
            if (IsEnglishLikeLanguage(language))
            {
                AddEnglishTexts();
            }
            AddLocalizedTexts(language);

            // An independent copy taken before the restore, so later changes to texts do not alter
            // it.
            Dictionary<string, string> defaults = new Dictionary<string, string>(texts, StringComparer.OrdinalIgnoreCase);
            texts.Clear();
            foreach (KeyValuePair<string, string> pair in saved)
            {
                texts[pair.Key] = pair.Value;
            }
            return defaults;
        }

        /// <summary>
        /// Replaces values that are still the generated English or Chinese text with the language's
        /// own default, so files created before a translation existed pick it up. Image keys and
        /// keys missing from either default table are skipped, and any other value counts as a user
        /// edit. For example, an fr-FR file with common.close=Close becomes common.close=Fermer,
        /// while common.close=Fermer la fenêtre is kept.
        /// </summary>
        private static string UpdateGeneratedLanguageDefaults(string content, Dictionary<string, string> defaults, Dictionary<string, string> englishDefaults, Dictionary<string, string> chineseDefaults)
        {
            if (string.IsNullOrEmpty(content) || defaults == null || englishDefaults == null || chineseDefaults == null)
            {
                return content;
            }

            string[] lines = content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            bool changed = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string raw = lines[i];
                string trimmed = raw.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                int eq = raw.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }

                string key = raw.Substring(0, eq).Trim();
                string defaultValue;
                string englishValue;
                // Image keys are handled by UpdateImageDefaults, and a key with no language or
                // English default has nothing to compare against.
                if (key.StartsWith("image.", StringComparison.OrdinalIgnoreCase) ||
                    !defaults.TryGetValue(key, out defaultValue) ||
                    !englishDefaults.TryGetValue(key, out englishValue))
                {
                    continue;
                }
                string chineseValue;
                // chineseValue stays null when the key has no Chinese default, and an ordinal
                // comparison with null is simply false.
                chineseDefaults.TryGetValue(key, out chineseValue);

                string value = DecodeValue(raw.Substring(eq + 1).Trim());
                bool oldGeneratedText = string.Equals(value, englishValue, StringComparison.Ordinal) ||
                    string.Equals(value, chineseValue, StringComparison.Ordinal);
                // For en-US the language default equals the English value, so only lines still
                // holding the Chinese text change. The reverse holds for zh-CN.
                if (oldGeneratedText && !string.Equals(value, defaultValue, StringComparison.Ordinal))
                {
                    lines[i] = raw.Substring(0, eq + 1) + EncodeValue(defaultValue);
                    changed = true;
                }
            }

            if (!changed)
            {
                return content;
            }

            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Fills empty localized image entries, such as "image.TipPic1=", with the language's
        /// default reference. Non-empty values and image keys not in LocalizedImageKeys are left
        /// alone.
        /// </summary>
        private static string UpdateImageDefaults(string content, string language)
        {
            if (string.IsNullOrEmpty(content))
            {
                return content;
            }

            string[] lines = content.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            bool changed = false;
            for (int i = 0; i < lines.Length; i++)
            {
                string raw = lines[i];
                string trimmed = raw.Trim();
                if (trimmed.Length == 0 || trimmed.StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }

                int eq = trimmed.IndexOf('=');
                if (eq <= 0)
                {
                    continue;
                }

                string key = trimmed.Substring(0, eq).Trim();
                if (!key.StartsWith("image.", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                string imageKey = key.Substring("image.".Length).Trim();
                if (!IsLocalizedImageKey(imageKey))
                {
                    continue;
                }

                string value = trimmed.Substring(eq + 1).Trim();
                if (value.Length == 0)
                {
                    // The split point is found again on the raw line, so any indentation before
                    // the key survives the rewrite.
                    lines[i] = raw.Substring(0, raw.IndexOf('=') + 1) + GetDefaultImageReference(imageKey, language);
                    changed = true;
                }
            }

            if (!changed)
            {
                return content;
            }

            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Checks membership in LocalizedImageKeys, ignoring case.
        /// </summary>
        private static bool IsLocalizedImageKey(string imageKey)
        {
            if (string.IsNullOrWhiteSpace(imageKey))
            {
                return false;
            }

            for (int i = 0; i < LocalizedImageKeys.Length; i++)
            {
                if (string.Equals(LocalizedImageKeys[i], imageKey, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Writes a commented header, then one image.&lt;key&gt; line for each localized key with
        /// its default reference.
        /// </summary>
        private static void AppendImageReferenceSection(StringBuilder builder, string language)
        {
            builder.AppendLine();
            builder.AppendLine("# Localized tutorial and tip images.");
            builder.AppendLine("# Leave empty to use built-in defaults.");
            builder.AppendLine("# Default image folder: save/lang_pic/<language-code>/, then save/lang_pic/.");
            builder.AppendLine("# Chinese built-ins use TutorialPic1 / TipPic1.");
            builder.AppendLine("# English built-ins use TutorialPic1_en / TipPic1_en when those resources exist.");
            builder.AppendLine("# Russian built-ins use TutorialPic1_ru / TipPic1_ru when those resources exist.");
            for (int i = 0; i < LocalizedImageKeys.Length; i++)
            {
                builder.AppendLine("image." + LocalizedImageKeys[i] + "=" + GetDefaultImageReference(LocalizedImageKeys[i], language));
            }
        }

        /// <summary>
        /// Chooses the value written for an image entry. For ru-RU with an embedded _ru picture it
        /// returns the resource name, for example TipPic1_ru. Otherwise it returns the file name
        /// TipPic1.png, which LoadImageOverride looks for under lang_pic.
        /// </summary>
        private static string GetDefaultImageReference(string imageKey, string language)
        {
            // The picture is loaded only to prove the resource exists, and is disposed right
            // afterwards.
            Image russianImage = string.Equals(language, "ru-RU", StringComparison.OrdinalIgnoreCase) ? LoadResourceImage(imageKey + "_ru") : null;
            if (russianImage != null)
            {
                russianImage.Dispose();
                return imageKey + "_ru";
            }

            return imageKey + ".png";
        }

        /// <summary>
        /// Resolves an image.* value in this order: as a resource name, then, for relative paths,
        /// under the lang_pic folders, and then next to the defining language file. A rooted path
        /// is loaded as given. Returns null when nothing loads, so GetImage falls back to the
        /// built-ins.
        /// </summary>
        private static Image LoadImageOverride(string imageKey, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            value = value.Trim();
            // A value such as TipPic1_ru names an embedded picture and needs no file.
            Image resourceImage = LoadResourceImage(value);
            if (resourceImage != null)
            {
                return resourceImage;
            }

            string path = value;
            try
            {
                // Rooted paths skip the folder searches and go straight to the file check.
                if (!Path.IsPathRooted(path))
                {
                    Image externalPicFolderImage = LoadImageFromLanguagePicFolder(imageKey, path);
                    if (externalPicFolderImage != null)
                    {
                        return externalPicFolderImage;
                    }

                    string folder;
                    // If no lang_pic folder has the file, the path is taken relative to the folder
                    // of the language file that defined this key.
                    if (imageOverrideFolders.TryGetValue(imageKey, out folder) && !string.IsNullOrWhiteSpace(folder))
                    {
                        path = Path.Combine(folder, path);
                    }
                }

                if (!File.Exists(path))
                {
                    return null;
                }

                // Image.FromFile keeps the file locked while the image is alive. Copying into a
                // new Bitmap and disposing the original releases the file.
                using (Image fromFile = Image.FromFile(path))
                {
                    return new Bitmap(fromFile);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Searches the candidate save folders in order and, inside each one, tries
        /// lang_pic/&lt;current language&gt;/ before lang_pic/. For TipPic1.png under ru-RU it
        /// checks save/lang_pic/ru-RU/TipPic1.png, then save/lang_pic/TipPic1.png, then the next
        /// save folder.
        /// </summary>
        private static Image LoadImageFromLanguagePicFolder(string imageKey, string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return null;
            }

            string[] folders = GetImageSearchSaveFolders(imageKey);
            for (int i = 0; i < folders.Length; i++)
            {
                Image image = LoadImageFromLanguagePicFolder(folders[i], relativePath, currentLanguage);
                if (image != null)
                {
                    return image;
                }
                // An empty language selects lang_pic itself for the second try.
                image = LoadImageFromLanguagePicFolder(folders[i], relativePath, "");
                if (image != null)
                {
                    return image;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads relativePath from one lang_pic folder, or from its language subfolder when
        /// language is not blank. Returns null for blank input, a missing file or any exception.
        /// </summary>
        private static Image LoadImageFromLanguagePicFolder(string saveFolder, string relativePath, string language)
        {
            if (string.IsNullOrWhiteSpace(saveFolder) || string.IsNullOrWhiteSpace(relativePath))
            {
                return null;
            }

            try
            {
                string picFolder = string.IsNullOrWhiteSpace(language) ? Path.Combine(saveFolder, "lang_pic") : Path.Combine(saveFolder, "lang_pic", language);
                string candidate = Path.Combine(picFolder, relativePath);
                string fullCandidate = Path.GetFullPath(candidate);
                string fullFolder = Path.GetFullPath(picFolder);
                // The combined path is normalized and must still begin with the picture folder's
                // path. A value like ..\..\other.png resolves outside that folder and returns
                // null.
                if (!fullCandidate.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }
                if (!File.Exists(fullCandidate))
                {
                    return null;
                }

                using (Image fromFile = Image.FromFile(fullCandidate))
                {
                    return new Bitmap(fromFile);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Orders the save folders for picture lookups. First comes the folder owning the language
        /// file that defined this key, then the folder of language.txt, then every save folder.
        /// AddSaveFolder drops blanks and duplicates, so each folder is searched only once.
        /// </summary>
        private static string[] GetImageSearchSaveFolders(string imageKey)
        {
            List<string> folders = new List<string>();
            string languageFolder;
            if (!string.IsNullOrWhiteSpace(imageKey) && imageOverrideFolders.TryGetValue(imageKey, out languageFolder))
            {
                AddSaveFolder(folders, GetSaveFolderFromLanguageFolder(languageFolder));
            }
            AddSaveFolder(folders, activeSaveFolder);
            string[] saveFolders = GetSaveFolders();
            for (int i = 0; i < saveFolders.Length; i++)
            {
                AddSaveFolder(folders, saveFolders[i]);
            }
            return folders.ToArray();
        }

        /// <summary>
        /// Chooses an embedded picture. ru-RU tries _ru first, every non-zh code then tries _en,
        /// and all codes try the plain resource. zh codes finally try _en. So ja-JP gets TipPic1_en
        /// if it exists, else TipPic1, and zh-CN gets TipPic1, else TipPic1_en.
        /// </summary>
        private static Image LoadDefaultLocalizedImage(string imageKey)
        {
            if (string.Equals(currentLanguage, "ru-RU", StringComparison.OrdinalIgnoreCase))
            {
                Image russianImage = LoadResourceImage(imageKey + "_ru");
                if (russianImage != null)
                {
                    return russianImage;
                }
            }

            if (IsEnglishLikeLanguage(currentLanguage))
            {
                Image englishImage = LoadResourceImage(imageKey + "_en");
                if (englishImage != null)
                {
                    return englishImage;
                }
            }

            Image chineseImage = LoadResourceImage(imageKey);
            if (chineseImage != null)
            {
                return chineseImage;
            }

            // Chinese codes reach the English picture only when the plain resource is missing.
            if (!IsEnglishLikeLanguage(currentLanguage))
            {
                Image englishFallback = LoadResourceImage(imageKey + "_en");
                if (englishFallback != null)
                {
                    return englishFallback;
                }
            }

            return null;
        }

        /// <summary>
        /// Looks up an embedded resource by name and returns a new Bitmap copy. It returns null
        /// when the name is blank or unknown, when the resource is not an image, or when the lookup
        /// throws.
        /// </summary>
        private static Image LoadResourceImage(string resourceName)
        {
            if (string.IsNullOrWhiteSpace(resourceName))
            {
                return null;
            }

            try
            {
                object resource = Properties.Resources.ResourceManager.GetObject(resourceName);
                Image image = resource as Image;
                if (image == null)
                {
                    return null;
                }
                // The copy gives the caller an image it can dispose independently of the resource
                // object.
                return new Bitmap(image);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Every non-blank code that does not start with zh counts, so ja-JP, ru-RU and the rest
        /// get the English layer and the English picture fallbacks. A blank code returns false.
        /// </summary>
        private static bool IsEnglishLikeLanguage(string language)
        {
            if (string.IsNullOrWhiteSpace(language))
            {
                return false;
            }

            return !language.StartsWith("zh", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reports whether content has an active key=value line for key, ignoring case and
        /// surrounding spaces. A commented-out line such as "# common.close=Close" does not count,
        /// so the key is appended again.
        /// </summary>
        private static bool LanguageFileContainsKey(string content, string key)
        {
            if (string.IsNullOrWhiteSpace(content) || string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            using (StringReader reader = new StringReader(content))
            {
                string rawLine;
                while ((rawLine = reader.ReadLine()) != null)
                {
                    string line = rawLine.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    int eq = line.IndexOf('=');
                    if (eq <= 0)
                    {
                        continue;
                    }

                    string existingKey = line.Substring(0, eq).Trim();
                    if (string.Equals(existingKey, key, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the lang folder under each save folder, in save-folder order and without
        /// duplicates.
        /// </summary>
        private static string[] GetLanguageFolders()
        {
            List<string> folders = new List<string>();
            string[] saveFolders = GetSaveFolders();
            for (int i = 0; i < saveFolders.Length; i++)
            {
                AddLanguageFolder(folders, saveFolders[i]);
            }
            return folders.ToArray();
        }

        /// <summary>
        /// Returns save folders in search order. It starts with save beside BaseDirectory and
        /// beside Application.StartupPath. Outside loader mode, when the project file is found
        /// above the executable, it adds save in the project root, in bin/Debug and in bin/Release.
        /// Paths are full paths, with duplicates dropped.
        /// </summary>
        private static string[] GetSaveFolders()
        {
            List<string> folders = new List<string>();
            string[] primaryFolders = GetPrimarySaveFolders();
            for (int i = 0; i < primaryFolders.Length; i++)
            {
                AddSaveFolder(folders, primaryFolders[i]);
            }

            if (loaderMode)
            {
                return folders.ToArray();
            }

            string baseFolder = GetBaseFolder();
            string projectRoot = FindProjectRoot(baseFolder);
            if (!string.IsNullOrWhiteSpace(projectRoot))
            {
                AddSaveFolderFromBase(folders, projectRoot);
                AddSaveFolderFromBase(folders, Path.Combine(projectRoot, "bin", "Debug"));
                AddSaveFolderFromBase(folders, Path.Combine(projectRoot, "bin", "Release"));
            }
            return folders.ToArray();
        }

        /// <summary>
        /// Returns the same folders in the same order as GetSaveFolders. The first one holding a
        /// non-blank language.txt decides the language.
        /// </summary>
        private static string[] GetPreferredLanguageSaveFolders()
        {
            List<string> folders = new List<string>();
            string[] primaryFolders = GetPrimarySaveFolders();
            for (int i = 0; i < primaryFolders.Length; i++)
            {
                AddSaveFolder(folders, primaryFolders[i]);
            }

            if (!loaderMode)
            {
                string baseFolder = GetBaseFolder();
                string projectRoot = FindProjectRoot(baseFolder);
                if (!string.IsNullOrWhiteSpace(projectRoot))
                {
                    AddSaveFolderFromBase(folders, projectRoot);
                }
            }

            if (!loaderMode)
            {
                string baseFolder = GetBaseFolder();
                string projectRoot = FindProjectRoot(baseFolder);
                if (!string.IsNullOrWhiteSpace(projectRoot))
                {
                    AddSaveFolderFromBase(folders, Path.Combine(projectRoot, "bin", "Debug"));
                    AddSaveFolderFromBase(folders, Path.Combine(projectRoot, "bin", "Release"));
                }
            }

            return folders.ToArray();
        }

        /// <summary>
        /// BaseDirectory and StartupPath usually name the same folder, and in that case
        /// deduplication leaves a single entry.
        /// </summary>
        private static string[] GetPrimarySaveFolders()
        {
            List<string> folders = new List<string>();
            AddSaveFolderFromBase(folders, GetBaseFolder());
            try
            {
                AddSaveFolderFromBase(folders, Application.StartupPath);
            }
            catch
            {
            }
            return folders.ToArray();
        }

        /// <summary>
        /// Falls back to Application.StartupPath if reading BaseDirectory throws.
        /// </summary>
        private static string GetBaseFolder()
        {
            try
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
            catch
            {
                return Application.StartupPath;
            }
        }

        /// <summary>
        /// Adds baseFolder/lang as a full path unless an equal path, ignoring case, is already
        /// listed. Blank or invalid paths are skipped.
        /// </summary>
        private static void AddLanguageFolder(List<string> folders, string baseFolder)
        {
            if (folders == null || string.IsNullOrWhiteSpace(baseFolder))
            {
                return;
            }

            string candidate;
            try
            {
                candidate = Path.GetFullPath(Path.Combine(baseFolder, "lang"));
            }
            catch
            {
                return;
            }

            for (int i = 0; i < folders.Count; i++)
            {
                if (string.Equals(folders[i], candidate, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            folders.Add(candidate);
        }

        /// <summary>
        /// Adds baseFolder/save through AddSaveFolder. Path errors are swallowed.
        /// </summary>
        private static void AddSaveFolderFromBase(List<string> folders, string baseFolder)
        {
            if (folders == null || string.IsNullOrWhiteSpace(baseFolder))
            {
                return;
            }

            try
            {
                AddSaveFolder(folders, Path.GetFullPath(Path.Combine(baseFolder, "save")));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Normalizes to a full path and appends it unless it is already present, comparing
        /// case-insensitively. For example, "C:\App\save" and "c:\app\.\save" become one entry.
        /// </summary>
        private static void AddSaveFolder(List<string> folders, string saveFolder)
        {
            if (folders == null || string.IsNullOrWhiteSpace(saveFolder))
            {
                return;
            }

            string candidate;
            try
            {
                candidate = Path.GetFullPath(saveFolder);
            }
            catch
            {
                return;
            }

            for (int i = 0; i < folders.Count; i++)
            {
                if (string.Equals(folders[i], candidate, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            folders.Add(candidate);
        }

        /// <summary>
        /// Walks up from baseFolder to the first directory that contains the project file. An
        /// installed copy has none, so this returns an empty string and only the primary save
        /// folders are used.
        /// </summary>
        private static string FindProjectRoot(string baseFolder)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(baseFolder))
                {
                    return "";
                }

                DirectoryInfo directory = new DirectoryInfo(baseFolder);
                while (directory != null)
                {
                    if (File.Exists(Path.Combine(directory.FullName, "SimpleMousePendantLoader.csproj")))
                    {
                        return directory.FullName;
                    }
                    directory = directory.Parent;
                }
            }
            catch
            {
            }

            return "";
        }

        /// <summary>
        /// For example, " en-US" followed by a line break becomes "en-US". The byte-order mark is
        /// removed between two trims, so whitespace on either side of it goes too.
        /// </summary>
        private static string CleanLanguageName(string language)
        {
            if (language == null)
            {
                return "";
            }
            return language.Trim().TrimStart('\uFEFF').Trim();
        }

        /// <summary>
        /// Escapes a value so it fits on one file line. Backslashes are doubled first, then CR and
        /// LF become \r and \n. Doubling has to come first, or the backslashes just added for line
        /// breaks would be doubled too. For example, C:\new followed by a line break is written as
        /// C:\\new\n.
        /// </summary>
        private static string EncodeValue(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value
                .Replace("\\", "\\\\")
                .Replace("\r", "\\r")
                .Replace("\n", "\\n");
        }

        /// <summary>
        /// Reverses EncodeValue. \r and \n become CR and LF, and a backslash before any other
        /// character yields that character, so \\ gives one backslash and \t gives t. A lone
        /// backslash at the very end is kept.
        /// </summary>
        private static string DecodeValue(string value)
        {
            if (value == null)
            {
                return "";
            }

            StringBuilder builder = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                if (ch == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    if (next == 'r')
                    {
                        builder.Append('\r');
                    }
                    else if (next == 'n')
                    {
                        builder.Append('\n');
                    }
                    else
                    {
                        builder.Append(next);
                    }
                }
                else
                {
                    builder.Append(ch);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Sets the text of the first control with this name anywhere under root. A missing control
        /// is ignored, and null text becomes an empty string.
        /// </summary>
        private static void SetControlText(Control root, string controlName, string text)
        {
            if (root == null || string.IsNullOrEmpty(controlName))
            {
                return;
            }

            Control[] controls = root.Controls.Find(controlName, true);
            if (controls == null || controls.Length == 0)
            {
                return;
            }
            controls[0].Text = text ?? "";
        }

        /// <summary>
        /// Replaces a control's text with the localized default only when the current text exactly
        /// equals one of knownDefaults, so text the user typed is kept. The comparison is ordinal
        /// and case-sensitive.
        /// </summary>
        private static void SetDefaultControlText(Control root, string controlName, string key, string fallback, params string[] knownDefaults)
        {
            if (root == null || string.IsNullOrEmpty(controlName))
            {
                return;
            }

            Control[] controls = root.Controls.Find(controlName, true);
            if (controls == null || controls.Length == 0)
            {
                return;
            }

            string current = controls[0].Text ?? "";
            bool shouldReplace = false;
            if (knownDefaults != null)
            {
                for (int i = 0; i < knownDefaults.Length; i++)
                {
                    if (string.Equals(current, knownDefaults[i], StringComparison.Ordinal))
                    {
                        shouldReplace = true;
                        break;
                    }
                }
            }

            if (shouldReplace)
            {
                controls[0].Text = Text(key, fallback);
            }
        }

        /// <summary>
        /// Renames tool strip items by name in two ways. The first is a field on the form's class
        /// with that name, which reaches designer-created menu items. The second is the context
        /// menus attached to any control in the tree. Reflection errors are swallowed so the second
        /// way still runs.
        /// </summary>
        private static void SetToolStripText(Form form, string itemName, string text)
        {
            if (form == null || string.IsNullOrEmpty(itemName))
            {
                return;
            }

            try
            {
                // Public and non-public instance fields are both searched, because
                // designer-generated fields may be private.
                FieldInfo itemField = form.GetType().GetField(itemName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                ToolStripItem item = itemField != null ? itemField.GetValue(form) as ToolStripItem : null;
                if (item != null)
                {
                    item.Text = text ?? "";
                }
            }
            catch
            {
            }

            // Runs even when the field lookup found the item, so a context menu item with the same
            // name is renamed as well.
            foreach (Control control in form.Controls)
            {
                SetToolStripTextRecursive(control, itemName, text);
            }
        }

        /// <summary>
        /// Walks the control tree depth-first and updates every attached ContextMenuStrip along the
        /// way.
        /// </summary>
        private static void SetToolStripTextRecursive(Control control, string itemName, string text)
        {
            if (control == null)
            {
                return;
            }

            ContextMenuStrip menu = control.ContextMenuStrip;
            if (menu != null)
            {
                SetToolStripText(menu.Items, itemName, text);
            }

            foreach (Control child in control.Controls)
            {
                SetToolStripTextRecursive(child, itemName, text);
            }
        }

        /// <summary>
        /// Renames every item whose name matches, ignoring case. Drop-down items are searched
        /// recursively so nested menu entries are reached too.
        /// </summary>
        private static void SetToolStripText(ToolStripItemCollection items, string itemName, string text)
        {
            if (items == null)
            {
                return;
            }

            foreach (ToolStripItem item in items)
            {
                if (string.Equals(item.Name, itemName, StringComparison.OrdinalIgnoreCase))
                {
                    item.Text = text ?? "";
                }
                ToolStripDropDownItem dropDown = item as ToolStripDropDownItem;
                if (dropDown != null)
                {
                    SetToolStripText(dropDown.DropDownItems, itemName, text);
                }
            }
        }
    }
}
