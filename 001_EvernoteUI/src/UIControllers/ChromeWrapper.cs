#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Threading;
using Evernote.Common.Logging;
using Evernote.Common.Utils;
using Evernote.Core.Base;
using Evernote.Core.Helpers;
using Evernote.Core.NativeObjects;
using Evernote.UI.Controllers;
using Evernote.UI.Entities;
using Evernote.UI.Utils;
using IComDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

#endregion

namespace Evernote.UI.UIControllers
{
    /// <summary>
    /// Hosts the native browser that shows and edits text notes inside a parent window, and
    /// exposes it through the browser-wrapper interface: the text-note twin of InkWrapper. Calls
    /// run on the dispatcher thread that created the browser (callers on other threads wait for
    /// it), and the browser's callbacks are raised as the events below. A callback's handler
    /// errors are logged and never reach native code.
    /// </summary>
    public class ChromeWrapper : NativeObject, IBrowserWrapper
    {
        /// <summary>
        /// How an encrypted block stands in the note's HTML (see ChromeEncryptionController).
        /// </summary>
        private const string EncryptedTextImage = @"<img src=""en-resource://database/pprotect";

        private static readonly object _syncInstance = new object();
        private readonly object _sync = new object();
        private readonly Dispatcher _dispatcher;
        private readonly IntPtr _chromeHwnd;
        private readonly bool _isNotEditor;
        private bool _focused;

        /// <summary>
        /// The delegates handed to native code are kept in fields so the garbage collector cannot
        /// reclaim them while the browser still holds their function pointers.
        /// </summary>
        private readonly Action _internalHtmlLoaded;
        private readonly Action _internalHtmlLoadFailed;
        private readonly Action _internalContentChanged;
        private readonly GotFocusEventHandler _internalFocus;
        private readonly OnKeydownHandler _internalKeydown;
        private readonly NavigationEventHandler _internalNavigation;
        private readonly InterseptRequest _internalRequest;
        private readonly OnNewWindowJS _internalNewWindow;
        private readonly ShowContextMenuEventHandler _internalContextMenu;
        private readonly OnSelectionChanged _internalSelectionChanged;
        private readonly OnElementDeleted _internalElementDeleted;
        private readonly OnGetNewFontSizeInternal _internalNewFontSize;
        private readonly OnPaste _internalPaste;
        private readonly SpellCheckDelegate _internalSpellCheck;
        private readonly CorrectWordSpelling _internalCorrectWord;
        private readonly OnDNDEnterOrOver _internalDragOver;
        private readonly OnDNDLeave _internalDragLeave;
        private readonly ChromeDropDelegate _internalDrop;
        private readonly SetItemContentsForDragAndDrop _internalDragContents;
        private readonly RenewCacheEventHandler _internalRenewCache;
        private readonly ResourceLoaderDelegate _internalResourceLoader;

        #region Native methods

        /// <summary>
        /// Every entry point takes the browser instance; calls that pass "this" rely on
        /// NativeObject converting to it. Strings come back as BSTRs that the caller frees.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr Chrome_Create(IntPtr pENBase, IntPtr hwnd, [MarshalAs(UnmanagedType.I1)] bool readOnly);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_Destroy(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr Chrome_GetWindow(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_RegisterCustomScheme([MarshalAs(UnmanagedType.LPWStr)] string scheme);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetDelegates(IntPtr instance, Action onLoaded, Action onLoadFailed,
            Action onContentChanged, GotFocusEventHandler onFocus, OnKeydownHandler onKeyDown);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetNavigationDelegates(IntPtr instance, NavigationEventHandler onNavigation,
            InterseptRequest onRequest, OnNewWindowJS onNewWindow);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetEditorDelegates(IntPtr instance, ShowContextMenuEventHandler onContextMenu,
            OnSelectionChanged onSelectionChanged, OnElementDeleted onElementDeleted, OnGetNewFontSizeInternal onNewFontSize,
            OnPaste onPaste, SpellCheckDelegate onSpellCheck, CorrectWordSpelling onCorrectWord);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetDragDropDelegates(IntPtr instance, OnDNDEnterOrOver onDragOver,
            OnDNDLeave onDragLeave, ChromeDropDelegate onDrop, SetItemContentsForDragAndDrop onDragContents);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetCacheDelegates(IntPtr instance, RenewCacheEventHandler onRenewCache,
            ResourceLoaderDelegate onLoadResource);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_Resize(IntPtr instance, int width, int height);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_ResizeToParent(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetPageSize(IntPtr instance, ref int width, ref int height);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_DrawDC(IntPtr instance, IntPtr hdc, int width, int height);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_LoadHTML(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string html);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_LoadURL(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string url);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetHtml(IntPtr instance, out IntPtr html);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetSelectedHtml(IntPtr instance, int mode, out IntPtr html);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetSelectedText(IntPtr instance, out IntPtr text);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetSelectedNodeTag(IntPtr instance, out IntPtr tag);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetLinkContent(IntPtr instance, out IntPtr href);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetSelectionStyle(IntPtr instance, out NativeSelectionStyle style);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Chrome_ExecuteCommand(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string name,
            [MarshalAs(UnmanagedType.LPWStr)] string value);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Chrome_IsEditable(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetEditable(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool editable);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Chrome_CanUndo(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Chrome_CanRedo(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Chrome_CanSelectAll(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Chrome_SelectionInsideTable(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_FixSelection(IntPtr instance, int mode);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_ClearUndoRedoStack(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetFocus(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool focus);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Chrome_HighlightWords(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string words);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_RemoveHighlighting(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetDefaultFont(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string fontFamily,
            int pointSize);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetDefaultStyle(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string fontSize);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_RemoveDefaultStyle(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_ReplaceMisspelledWord(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string word);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_RemoveMisspelledMarker(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_ReplaceEncryptedText(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string html);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_ReplaceLinkWithText(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string href,
            [MarshalAs(UnmanagedType.LPWStr)] string text);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr Chrome_ShowEncryptedText(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string src,
            [MarshalAs(UnmanagedType.LPWStr)] string text);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_CloseEncryptedText(IntPtr instance, IntPtr container,
            [MarshalAs(UnmanagedType.LPWStr)] string src);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetEncryptedText(IntPtr instance, IntPtr container, out IntPtr text);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern int Chrome_GetImageCount(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr Chrome_GetImage(IntPtr instance, int index);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SelectImage(IntPtr instance, IntPtr image, [MarshalAs(UnmanagedType.I1)] bool select);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Chrome_IsImageSelected(IntPtr instance, IntPtr image);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Chrome_SetImageSrc(IntPtr instance, IntPtr image, [MarshalAs(UnmanagedType.LPWStr)] string src);

        /// <summary>
        /// The contents come back in memory allocated with CoTaskMemAlloc.
        /// </summary>
        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetImageContents(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string url,
            out IntPtr contents, out int count);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_DisableCache(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool disable);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Chrome_DropCache(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string url);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern IntPtr Chrome_GetElementById(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string id);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetElementValueById(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string id,
            out IntPtr value);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetElementAttribute(IntPtr instance, IntPtr element,
            [MarshalAs(UnmanagedType.LPWStr)] string name, out IntPtr value);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetElementAttribute(IntPtr instance, IntPtr element,
            [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.LPWStr)] string value);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_RemoveElementAttribute(IntPtr instance, IntPtr element,
            [MarshalAs(UnmanagedType.LPWStr)] string name);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetElementStyleProperty(IntPtr instance, IntPtr element,
            [MarshalAs(UnmanagedType.LPWStr)] string key, [MarshalAs(UnmanagedType.LPWStr)] string value);

        [DllImport("Evernote.NativeCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool Chrome_HasPopupOpened(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_ClosePopup(IntPtr instance);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_GetRequestCookies(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string url,
            out IntPtr cookies);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetRequestCookies(IntPtr instance, [MarshalAs(UnmanagedType.LPWStr)] string url,
            [MarshalAs(UnmanagedType.LPWStr)] string cookies);

        [DllImport("Evernote.NativeCore.dll")]
        private static extern void Chrome_SetScrollMode(IntPtr instance, [MarshalAs(UnmanagedType.I1)] bool useCustomMode,
            int horizontal, int vertical);

        #endregion

        /// <summary>
        /// Printer and thumbnailer browsers are created read-only and never report content
        /// changes. Creation and the window lookup are serialised across all instances.
        /// </summary>
        public ChromeWrapper(IntPtr parentWindow, Dispatcher dispatcher, NoteContentEditorType type)
        {
            EditorType = type;
            _isNotEditor = type == NoteContentEditorType.Printer || type == NoteContentEditorType.Thumbnailer;
            _dispatcher = dispatcher;
            IntPtr instance;
            lock (_syncInstance)
            {
                instance = Chrome_Create(ApplicationController.Instance.Facade.CurrentENBase, parentWindow, _isNotEditor);
                _chromeHwnd = Chrome_GetWindow(instance);
            }
            _nativeInstance = instance;

            _internalHtmlLoaded = () => Raise(HtmlLoaded);
            _internalHtmlLoadFailed = () => Raise(HtmlLoadFailed);
            if (!_isNotEditor)
            {
                _internalContentChanged = () => Raise(ContentChanged);
            }
            _internalFocus = ChromeFocusChanged;
            _internalKeydown = ChromeKeydown;
            Chrome_SetDelegates(instance, _internalHtmlLoaded, _internalHtmlLoadFailed, _internalContentChanged,
                _internalFocus, _internalKeydown);

            _internalNavigation = ChromeNavigation;
            _internalRequest = ChromeRequestStarting;
            _internalNewWindow = ChromeNewWindow;
            Chrome_SetNavigationDelegates(instance, _internalNavigation, _internalRequest, _internalNewWindow);

            _internalContextMenu = ChromeContextMenu;
            _internalSelectionChanged = ChromeSelectionChanged;
            _internalElementDeleted = ChromeElementDeleted;
            _internalNewFontSize = ChromeNewFontSize;
            _internalPaste = ChromePaste;
            _internalSpellCheck = ChromeSpellCheck;
            _internalCorrectWord = ChromeCorrectWord;
            Chrome_SetEditorDelegates(instance, _internalContextMenu, _internalSelectionChanged, _internalElementDeleted,
                _internalNewFontSize, _internalPaste, _internalSpellCheck, _internalCorrectWord);

            _internalDragOver = ChromeDragOver;
            _internalDragLeave = ChromeDragLeave;
            _internalDrop = ChromeDrop;
            _internalDragContents = ChromeDragContents;
            Chrome_SetDragDropDelegates(instance, _internalDragOver, _internalDragLeave, _internalDrop, _internalDragContents);

            _internalRenewCache = ChromeRenewCache;
            _internalResourceLoader = ChromeLoadResource;
            Chrome_SetCacheDelegates(instance, _internalRenewCache, _internalResourceLoader);
        }

        public NoteContentEditorType EditorType { get; set; }

        public bool Disposed { get; protected set; }

        /// <summary>
        /// Lets pages navigate to scheme:... addresses (such as "native:"); those navigations are
        /// reported through OnNavigation instead of being loaded.
        /// </summary>
        public static void RegisterCustomScheme(string scheme)
        {
            Chrome_RegisterCustomScheme(scheme);
        }

        #region Events

        public event Action HtmlLoaded;

        public event Action HtmlLoadFailed;

        /// <summary>
        /// The user changed the note's content. Never raised by printer and thumbnailer browsers.
        /// </summary>
        public event Action ContentChanged;

        /// <summary>
        /// True when the browser gets the keyboard focus, false when it loses it.
        /// </summary>
        public event Action<bool> OnFocus;

        /// <summary>
        /// A key pressed in the browser, after the editor shortcuts have had it.
        /// </summary>
        public event Action<Key, ModifierKeys> KeyDown;

        public event ShowContextMenuEventHandler ShowContextMenu;

        /// <summary>
        /// A click on a link (or a navigation to a registered scheme); a handler may change url.
        /// </summary>
        public event OnChromeNavigationHandler OnNavigation;

        /// <summary>
        /// A request the browser is about to send; handlers may add to its headers, and a request
        /// any handler refuses is not sent.
        /// </summary>
        public event ChromeRequest OnChromeRequest;

        /// <summary>
        /// A page asks to open a window with (url, cookie); true from any handler means it was
        /// dealt with and no window opens.
        /// </summary>
        public event Func<string, string, bool> NewWindowOpen;

        /// <summary>
        /// The style at the selection, whether the selection is inside a shown encrypted block,
        /// and whether it spans mixed content (in which the list commands do not apply).
        /// </summary>
        public event Action<SelectionStyle, bool, bool> SelectionChanged;

        /// <summary>
        /// An element was deleted from the note: its node name and its data (for an image, its
        /// source).
        /// </summary>
        public event Action<string, string> ElementDeleted;

        /// <summary>
        /// Larger or smaller font (dir) asks for the size that follows the current one.
        /// </summary>
        public event OnGetNewFontSize GetNewFontSize;

        public event OnPaste Paste;

        public event SpellCheckDelegate SpellCheck;

        public event CorrectWordSpelling CorrectWord;

        public event OnDNDEnterOrOver DragEnterOrOver;

        public event OnDNDLeave DragLeave;

        public event ChromeDropDelegate Drop;

        /// <summary>
        /// An image is dragged out of the browser and needs its file contents.
        /// </summary>
        public event SetItemContentsForDragAndDrop DragItemContents;

        /// <summary>
        /// A cached resource must be rendered anew; the handler gives its contents.
        /// </summary>
        public event RenewCacheEventHandler RenewCacheRequested;

        /// <summary>
        /// The browser asks for one of the editor's own resources by name.
        /// </summary>
        public event ResourceLoaderDelegate LoadResource;

        #endregion

        #region Browser callbacks

        private static void Raise(Action handlers)
        {
            try
            {
                handlers?.Invoke();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private void ChromeFocusChanged(bool focused)
        {
            _focused = focused;
            try
            {
                OnFocus?.Invoke(focused);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// The editor shortcuts run first; whether one took the key goes back to the browser
        /// through handled, and the browser then leaves the key alone.
        /// </summary>
        private void ChromeKeydown(int keyCode, bool ctrlKey, bool shiftKey, bool altKey, ref bool handled)
        {
            try
            {
                Key key = NativeControlKeyHelper.GetKey(keyCode);
                ModifierKeys modifiers = NativeControlKeyHelper.GetModifierKeys(ctrlKey, shiftKey, altKey);
                handled = ShortcutController.Instance.ChromeInkKeydown(key, modifiers, true);
                KeyDown?.Invoke(key, modifiers);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// A url a handler changed goes back as a new string that the browser frees
        /// (CoTaskMemFree).
        /// </summary>
        private void ChromeNavigation(IntPtr nodeName, ref IntPtr url, int clickCount, int mouseX, int mouseY,
            int elementWidth, int elementHeight, IntPtr element)
        {
            try
            {
                var handlers = OnNavigation;
                if (handlers == null)
                {
                    return;
                }
                string original = Marshal.PtrToStringUni(url);
                string target = original;
                handlers(Marshal.PtrToStringUni(nodeName), ref target, clickCount, mouseX, mouseY, elementWidth,
                    elementHeight, element);
                if (target != original)
                {
                    url = Marshal.StringToCoTaskMemUni(target);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Every handler sees the request, with the headers the ones before it left. Changed
        /// headers go back as a new string that the browser frees (CoTaskMemFree).
        /// </summary>
        private bool ChromeRequestStarting(IntPtr url, IntPtr method, ref IntPtr headers, int resourceRequestType)
        {
            try
            {
                var handlers = OnChromeRequest;
                if (handlers == null)
                {
                    return true;
                }
                string urlString = Marshal.PtrToStringUni(url);
                string methodString = Marshal.PtrToStringUni(method);
                string original = Marshal.PtrToStringUni(headers);
                string current = original;
                bool send = true;
                foreach (ChromeRequest handler in handlers.GetInvocationList())
                {
                    send &= handler(urlString, methodString, ref current, (ResourceRequestType) resourceRequestType);
                }
                if (current != original)
                {
                    headers = Marshal.StringToCoTaskMemUni(current);
                }
                return send;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return true;
            }
        }

        private bool ChromeNewWindow(IntPtr url, IntPtr cookie)
        {
            try
            {
                var handlers = NewWindowOpen;
                if (handlers == null)
                {
                    return false;
                }
                string urlString = Marshal.PtrToStringUni(url);
                string cookieString = Marshal.PtrToStringUni(cookie);
                bool handled = false;
                foreach (Func<string, string, bool> handler in handlers.GetInvocationList())
                {
                    handled |= handler(urlString, cookieString);
                }
                return handled;
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return false;
            }
        }

        private void ChromeContextMenu(int x, int y, ContextMenuMediaType type, string href, string imageSrc,
            string selectedText, string misspelledWord)
        {
            try
            {
                ShowContextMenu?.Invoke(x, y, type, href, imageSrc, selectedText, misspelledWord);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// The style is read from the browser's record, which is valid only during the call.
        /// </summary>
        private void ChromeSelectionChanged(IntPtr selectionStyle)
        {
            try
            {
                var handlers = SelectionChanged;
                if (handlers == null || selectionStyle == IntPtr.Zero)
                {
                    return;
                }
                var style = (NativeSelectionStyle) Marshal.PtrToStructure(selectionStyle, typeof (NativeSelectionStyle));
                handlers(style.ToSelectionStyle(), style.InsideEncrypted, style.MixedContext);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private void ChromeElementDeleted(IntPtr nodeName, int length, IntPtr tagData, int tagDataLength)
        {
            try
            {
                ElementDeleted?.Invoke(PtrToString(nodeName, length), PtrToString(tagData, tagDataLength));
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Without an answer the size stays as it is.
        /// </summary>
        private void ChromeNewFontSize(IntPtr oldValue, int oldValueLength, out string newValue, int dir)
        {
            string current = PtrToString(oldValue, oldValueLength);
            newValue = current;
            try
            {
                GetNewFontSize?.Invoke(current, out newValue, dir);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private void ChromePaste(string[] files, ref bool stopExecution)
        {
            try
            {
                Paste?.Invoke(files, ref stopExecution);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private void ChromeSpellCheck(string word, ref int misspellPos, ref int misspellLength, bool manualExecution,
            ref bool stopExecution)
        {
            try
            {
                SpellCheck?.Invoke(word, ref misspellPos, ref misspellLength, manualExecution, ref stopExecution);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private bool ChromeCorrectWord(string misspelledWord, out string correctWord, ref bool stopExecution)
        {
            correctWord = null;
            try
            {
                var handlers = CorrectWord;
                return handlers != null && handlers(misspelledWord, out correctWord, ref stopExecution);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return false;
            }
        }

        private void ChromeDragOver(IComDataObject dataObject, int cursorPositionX, int cursorPositionY)
        {
            try
            {
                DragEnterOrOver?.Invoke(dataObject, cursorPositionX, cursorPositionY);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private void ChromeDragLeave(IComDataObject dataObject)
        {
            try
            {
                DragLeave?.Invoke(dataObject);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        /// <summary>
        /// Without a handler's text the browser inserts the dropped data itself.
        /// </summary>
        private void ChromeDrop(WebDropDataAdapter ptr, IComDataObject dataObject, out string html)
        {
            html = null;
            try
            {
                Drop?.Invoke(ptr, dataObject, out html);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private void ChromeDragContents(ref string url, out byte[] contents, out byte[] guid, int dragType)
        {
            contents = null;
            guid = null;
            try
            {
                DragItemContents?.Invoke(ref url, out contents, out guid, dragType);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        private bool ChromeRenewCache(string resourceUrl, RenewCacheReason reason, int chromeWidth, int chromeHeight,
            ref bool isAsync, ref byte[] contents)
        {
            try
            {
                var handlers = RenewCacheRequested;
                return handlers != null && handlers(resourceUrl, reason, chromeWidth, chromeHeight, ref isAsync, ref contents);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
                return false;
            }
        }

        private void ChromeLoadResource(out byte[] arr, out int count, string resourceName)
        {
            arr = null;
            count = 0;
            try
            {
                LoadResource?.Invoke(out arr, out count, resourceName);
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        #endregion

        #region Marshalling

        private void VerifyDisposed()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException("ChromeWrapper");
            }
        }

        /// <summary>
        /// Runs a browser call on the dispatcher thread, under _sync so Dispose cannot destroy
        /// the browser meanwhile. A call made after disposal, or one that fails, gives the
        /// default value.
        /// </summary>
        private T Invoke<T>(Func<T> call)
        {
            VerifyDisposed();
            Func<T> guarded = () =>
            {
                lock (_sync)
                {
                    return Disposed ? default(T) : call();
                }
            };
            object result = SafelyInvoker.Invoke(_dispatcher, guarded);
            return result is T ? (T) result : default(T);
        }

        private void Invoke(Action call)
        {
            Invoke(() =>
            {
                call();
                return true;
            });
        }

        private static string PtrToString(IntPtr ptr, int length)
        {
            return ptr == IntPtr.Zero ? null : Marshal.PtrToStringUni(ptr, length);
        }

        #endregion

        #region Loading

        public void LoadHTML(string html)
        {
            LoadHTML(html, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Returns before loading finishes; the outcome is reported through HtmlLoaded or
        /// HtmlLoadFailed.
        /// </summary>
        public void LoadHTML(string html, DispatcherPriority priority)
        {
            VerifyDisposed();
            Action<string, bool> load = LoadInternal;
            SafelyInvoker.BeginInvoke(_dispatcher, load, priority, html, false);
        }

        /// <summary>
        /// Returns before loading finishes, like LoadHTML.
        /// </summary>
        public void LoadURL(string url)
        {
            VerifyDisposed();
            Action<string, bool> load = LoadInternal;
            SafelyInvoker.BeginInvoke(_dispatcher, load, url, true);
        }

        /// <summary>
        /// Runs on the dispatcher; a failure is logged with what was to be loaded.
        /// </summary>
        private void LoadInternal(string content, bool isUrl)
        {
            try
            {
                lock (_sync)
                {
                    if (Disposed)
                    {
                        return;
                    }
                    if (isUrl)
                    {
                        Chrome_LoadURL(this, content);
                    }
                    else
                    {
                        Chrome_LoadHTML(this, content);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e + "tried to load " + (isUrl ? "url" : "string") + ": <<<'" + content + "'>>>.");
            }
        }

        public string GetHtml()
        {
            return Invoke(() =>
            {
                IntPtr html;
                Chrome_GetHtml(this, out html);
                return html.ToStringUniFromBstr();
            });
        }

        public void DisableCache(bool disable)
        {
            Invoke(() => Chrome_DisableCache(this, disable));
        }

        #endregion

        #region Selection and editing

        /// <summary>
        /// Runs one of the browser's editing commands (the names of EditorCommands) with its
        /// value; false when the browser did not run it.
        /// </summary>
        public bool ExecuteCoreCommand(string name, string value)
        {
            return Invoke(() => Chrome_ExecuteCommand(this, name, value ?? string.Empty));
        }

        public string GetSelectedHTML()
        {
            return Invoke(() =>
            {
                IntPtr html;
                Chrome_GetSelectedHtml(this, (int) GetSelectedHtmlMode.Default, out html);
                return html.ToStringUniFromBstr();
            });
        }

        public string GetSelectedText()
        {
            return Invoke(() =>
            {
                IntPtr text;
                Chrome_GetSelectedText(this, out text);
                return text.ToStringUniFromBstr();
            });
        }

        /// <summary>
        /// The tag name of the node at the selection, e.g. "A" or "IMG".
        /// </summary>
        public string GetSelectedNodeTag()
        {
            return Invoke(() =>
            {
                IntPtr tag;
                Chrome_GetSelectedNodeTag(this, out tag);
                return tag.ToStringUniFromBstr();
            });
        }

        /// <summary>
        /// The address of the link the selection is in; empty or null outside a link.
        /// </summary>
        public string GetLinkContent()
        {
            return Invoke(() =>
            {
                IntPtr href;
                Chrome_GetLinkContent(this, out href);
                return href.ToStringUniFromBstr();
            });
        }

        public SelectionStyle GetSelectionStyle()
        {
            return Invoke(() =>
            {
                NativeSelectionStyle style;
                Chrome_GetSelectionStyle(this, out style);
                return style.ToSelectionStyle();
            });
        }

        public bool IsSelectedTextAlreadyEncrypted()
        {
            string html = GetSelectedHTML();
            return !string.IsNullOrEmpty(html) && html.Contains(EncryptedTextImage);
        }

        public bool CanSelectAll()
        {
            return Invoke(() => Chrome_CanSelectAll(this));
        }

        public bool SelectionInsideTable()
        {
            return Invoke(() => Chrome_SelectionInsideTable(this));
        }

        public void FixSelection()
        {
            Invoke(() => Chrome_FixSelection(this, (int) FixSelectionMode.Default));
        }

        public bool IsEditable()
        {
            return Invoke(() => Chrome_IsEditable(this));
        }

        public void SetEditable(bool editable)
        {
            Invoke(() => Chrome_SetEditable(this, editable));
        }

        public bool CanUndo()
        {
            return Invoke(() => Chrome_CanUndo(this));
        }

        public bool CanRedo()
        {
            return Invoke(() => Chrome_CanRedo(this));
        }

        public void ClearUndoRedoStack()
        {
            Invoke(() => Chrome_ClearUndoRedoStack(this));
        }

        /// <summary>
        /// The font and size the browser uses for text that sets none.
        /// </summary>
        public void SetDefaultFont(string fontFamily, int pointSize)
        {
            Invoke(() => Chrome_SetDefaultFont(this, fontFamily, pointSize));
        }

        /// <summary>
        /// Applies the user's default font size (e.g. "14") to the note's text; RemoveDefaultStyle
        /// takes it off again.
        /// </summary>
        public void SetDefaultStyle(string fontSize)
        {
            Invoke(() => Chrome_SetDefaultStyle(this, fontSize));
        }

        public void RemoveDefaultStyle()
        {
            Invoke(() => Chrome_RemoveDefaultStyle(this));
        }

        public void ReplaceMisspeledWordText(string word)
        {
            Invoke(() => Chrome_ReplaceMisspelledWord(this, word));
        }

        public void RemoveMisspelledMarker()
        {
            Invoke(() => Chrome_RemoveMisspelledMarker(this));
        }

        /// <summary>
        /// Highlights the words and scrolls to the first; false when none is found.
        /// </summary>
        public bool Find(string findStr)
        {
            return Invoke(() => Chrome_HighlightWords(this, findStr));
        }

        public void ClearSearch()
        {
            Invoke(() => Chrome_RemoveHighlighting(this));
        }

        #endregion

        #region Encrypted text

        /// <summary>
        /// Replaces the selection with the encrypted block's image (html).
        /// </summary>
        public void ReplaceEncryptedText(string html)
        {
            Invoke(() => Chrome_ReplaceEncryptedText(this, html));
        }

        /// <summary>
        /// Replaces the element with the given source (an encrypted block's image) by plain text.
        /// </summary>
        public void ReplaceLinkWithText(string href, string text)
        {
            Invoke(() => Chrome_ReplaceLinkWithText(this, href, text));
        }

        /// <summary>
        /// Shows the decrypted text in place of the block's image (src); the container returned
        /// identifies the shown text for GetEncryptedText and CloseEncryptedText.
        /// </summary>
        public IntPtr ShowEncryptedText(string src, string text)
        {
            return Invoke(() => Chrome_ShowEncryptedText(this, src, text));
        }

        public string GetEncryptedText(IntPtr container)
        {
            return Invoke(() =>
            {
                IntPtr text;
                Chrome_GetEncryptedText(this, container, out text);
                return text.ToStringUniFromBstr();
            });
        }

        /// <summary>
        /// Puts the block's image (src) back in place of the shown text.
        /// </summary>
        public void CloseEncryptedText(IntPtr container, string src)
        {
            Invoke(() => Chrome_CloseEncryptedText(this, container, src));
        }

        #endregion

        #region Images and elements

        public List<ChromeImage> GetImageCollection()
        {
            return Invoke(() =>
            {
                var images = new List<ChromeImage>();
                int count = Chrome_GetImageCount(this);
                for (int i = 0; i < count; i++)
                {
                    IntPtr imageRef = Chrome_GetImage(this, i);
                    if (imageRef != IntPtr.Zero)
                    {
                        images.Add(new ChromeImage(this, imageRef) {Src = GetAttribute(imageRef, "src")});
                    }
                }
                return images;
            });
        }

        public void SelectImage(ChromeImage image, bool select)
        {
            Invoke(() => Chrome_SelectImage(this, image.ImageRef, select));
        }

        public bool IsImageSelected(ChromeImage image)
        {
            return Invoke(() => Chrome_IsImageSelected(this, image.ImageRef));
        }

        /// <summary>
        /// A negative width removes the image's width attribute.
        /// </summary>
        public void SetImageWidth(ChromeImage image, int width)
        {
            Invoke(() =>
            {
                if (width < 0)
                {
                    Chrome_RemoveElementAttribute(this, image.ImageRef, "width");
                }
                else
                {
                    Chrome_SetElementAttribute(this, image.ImageRef, "width", width.ToString(CultureInfo.InvariantCulture));
                }
            });
        }

        /// <summary>
        /// False when the browser did not take the new source.
        /// </summary>
        public bool SetImageSrc(ChromeImage image, string src)
        {
            return Invoke(() => Chrome_SetImageSrc(this, image.ImageRef, src));
        }

        /// <summary>
        /// Drops the browser's cached copy of the image's current source, so it is loaded again.
        /// </summary>
        public bool DropImageCache(ChromeImage image)
        {
            return Invoke(() => Chrome_DropCache(this, image.Src));
        }

        /// <summary>
        /// The bytes of an image the page shows, as the browser holds them.
        /// </summary>
        public byte[] SafelyGetImageContents(string url)
        {
            return Invoke(() =>
            {
                IntPtr contents;
                int count;
                Chrome_GetImageContents(this, url, out contents, out count);
                byte[] result;
                ArrayUtils.CreateArray(contents, count, out result, true);
                return result;
            });
        }

        /// <summary>
        /// Null when the page has no element with that id.
        /// </summary>
        public ChromeElement GetElementById(string id)
        {
            IntPtr element = Invoke(() => Chrome_GetElementById(this, id));
            return element == IntPtr.Zero ? null : new ChromeElement(this, element);
        }

        /// <summary>
        /// The current value of a form field, such as what the user typed in it.
        /// </summary>
        public string GetElementValueById(string id)
        {
            return Invoke(() =>
            {
                IntPtr value;
                Chrome_GetElementValueById(this, id, out value);
                return value.ToStringUniFromBstr();
            });
        }

        public string GetElementAttribute(IntPtr element, string name)
        {
            return Invoke(() => GetAttribute(element, name));
        }

        private string GetAttribute(IntPtr element, string name)
        {
            IntPtr value;
            Chrome_GetElementAttribute(this, element, name, out value);
            return value.ToStringUniFromBstr();
        }

        public void SetElementStyleProperty(IntPtr element, string key, string value)
        {
            Invoke(() => Chrome_SetElementStyleProperty(this, element, key, value));
        }

        #endregion

        #region Window, focus and rendering

        /// <summary>
        /// Sends a window message (e.g. a key the host forwards) to the browser's window.
        /// </summary>
        public IntPtr SendMessage(int message, IntPtr wParam, IntPtr lParam)
        {
            VerifyDisposed();
            return WinAPI.SendMessage(_chromeHwnd, (uint) message, wParam, lParam);
        }

        public bool IsFocused()
        {
            return !Disposed && _focused;
        }

        public void SetFocus(bool focus)
        {
            Invoke(() => Chrome_SetFocus(this, focus));
        }

        public void FitParent()
        {
            Invoke(() => Chrome_ResizeToParent(this));
        }

        /// <summary>
        /// A disposed browser is left alone.
        /// </summary>
        public void SizeTo(int width, int height)
        {
            if (!Disposed)
            {
                Invoke(() => Chrome_Resize(this, width, height));
            }
        }

        /// <summary>
        /// The size of the whole page; 0 x 0 when it cannot be read.
        /// </summary>
        public Size GetPageRect()
        {
            return Invoke(() =>
            {
                int width = 0, height = 0;
                Chrome_GetPageSize(this, ref width, ref height);
                return new Size(width, height);
            });
        }

        /// <summary>
        /// Draws the page at args' Width x Height and, for a thumbnail, scales the picture down to
        /// ScaledWidth x ScaledHeight. The caller owns the image; null when drawing failed.
        /// </summary>
        public Image GetBitMap(ThumbnailArgs args)
        {
            Image page = Invoke(() => DrawPage(args.Width, args.Height));
            if (page != null && (args.ScaledWidth != args.Width || args.ScaledHeight != args.Height))
            {
                new ThumbnailBadger().AdjustToSize(ref page, args.ScaledWidth, args.ScaledHeight);
            }
            return page;
        }

        private Bitmap DrawPage(int width, int height)
        {
            var bitmap = new Bitmap(width, height);
            try
            {
                DrawTo(Graphics.FromImage(bitmap), width, height);
                return bitmap;
            }
            catch
            {
                bitmap.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Records the page, at width x height, into the metafile (for printing).
        /// </summary>
        public void GetEmf(Metafile metafile, int width, int height)
        {
            Invoke(() => DrawTo(Graphics.FromImage(metafile), width, height));
        }

        /// <summary>
        /// The device context is released before the Graphics is disposed, or the image would
        /// stay locked.
        /// </summary>
        private void DrawTo(Graphics graphics, int width, int height)
        {
            using (graphics)
            {
                IntPtr hdc = graphics.GetHdc();
                try
                {
                    Chrome_DrawDC(this, hdc, width, height);
                }
                finally
                {
                    graphics.ReleaseHdc(hdc);
                }
            }
        }

        /// <summary>
        /// With useCustomMode the page's scroll bars follow the given modes; without, the browser
        /// shows them as the page needs.
        /// </summary>
        public void SetScrollMode(bool useCustomMode, ScrollbarMode horizontal, ScrollbarMode vertical)
        {
            Invoke(() => Chrome_SetScrollMode(this, useCustomMode, (int) horizontal, (int) vertical));
        }

        /// <summary>
        /// Whether a pop-up of the page (such as a drop-down list) is open.
        /// </summary>
        public bool HasPopupOpened()
        {
            return Invoke(() => Chrome_HasPopupOpened(this));
        }

        public void ClosePopup()
        {
            Invoke(() => Chrome_ClosePopup(this));
        }

        #endregion

        #region Cookies

        /// <summary>
        /// The cookies the browser sends to url, as one "name=value; ..." string.
        /// </summary>
        public string GetRequestCookies(string url)
        {
            return Invoke(() =>
            {
                IntPtr cookies;
                Chrome_GetRequestCookies(this, url, out cookies);
                return cookies.ToStringUniFromBstr();
            });
        }

        public void SetRequestCookies(string url, string cookies)
        {
            Invoke(() => Chrome_SetRequestCookies(this, url, cookies));
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Idempotent. Waits for a browser call in progress, then destroys the browser.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                lock (_sync)
                {
                    if (Disposed)
                    {
                        return;
                    }
                    Disposed = true;
                    Chrome_Destroy(this);
                    base.Dispose();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e);
            }
        }

        #endregion

        /// <summary>
        /// The browser's record of the style at the selection.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeSelectionStyle
        {
            [MarshalAs(UnmanagedType.LPWStr)] public string FontFamily;
            [MarshalAs(UnmanagedType.LPWStr)] public string FontSize;
            [MarshalAs(UnmanagedType.LPWStr)] public string ForeColor;
            [MarshalAs(UnmanagedType.I1)] public bool HasBold;
            [MarshalAs(UnmanagedType.I1)] public bool HasItalic;
            [MarshalAs(UnmanagedType.I1)] public bool HasUnderline;
            [MarshalAs(UnmanagedType.I1)] public bool HasStrikeout;
            public int AlignMode;
            [MarshalAs(UnmanagedType.I1)] public bool DefaultFontFamily;
            [MarshalAs(UnmanagedType.I1)] public bool DefaultFontSize;
            [MarshalAs(UnmanagedType.I1)] public bool InsideEncrypted;
            [MarshalAs(UnmanagedType.I1)] public bool MixedContext;

            public SelectionStyle ToSelectionStyle()
            {
                return new SelectionStyle
                {
                    FontFamily = FontFamily,
                    FontSize = FontSize,
                    ForeColor = ForeColor,
                    HasBold = HasBold,
                    HasItalic = HasItalic,
                    HasUnderline = HasUnderline,
                    HasStrikeout = HasStrikeout,
                    AlignMode = (AlignMode) AlignMode,
                    DefaultFontFamily = DefaultFontFamily,
                    DefaultFontSize = DefaultFontSize
                };
            }
        }
    }
}
