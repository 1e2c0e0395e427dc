/*
 * Runs the content-list check and drives the install UI, acting as delegate for the contents
 * window, the installer and the wait window. executeContentsCheck fetches the product list, builds
 * a checklist from _contentInstallList and shows the contents window: at launch this happens
 * synchronously, and from the menu it happens behind a modal wait window whose rendering starts a
 * background fetch. Installs started from the contents window go through VSGContentsInstaller,
 * whose completion writes the results back into _contentInstallList. After the contents window
 * step, terminate drops the service and installer, so each manager serves one check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using Ralleria.VOCALOID.VCSLib;
using Ralleria.VOCALOID.VOCALOID5.Properties;

namespace Ralleria.VOCALOID.VOCALOID5.VSGKit
{
    public class VSGContentsManager : VSGContentsWindowDelegate, VSGContentsInstallerDelegate, VSGWaitWindowDelegate
    {
        /// <summary>
        /// An entry of _dictComponent, keyed by drp; its id and serial number, together with the
        /// device ID, form the content detail key.
        /// </summary>
        public struct Component
        {
            public string id;
            public string serialNumber;
            public Component(string id, string serialNumber)
            {
                this.id = id;
                this.serialNumber = serialNumber;
            }
        }

        public enum CheckType
        {
            launch = 0  , // 起動時
            menu        , // メニューから
        };

        VCSContentsService          _service;
        VSGContentsInstaller        _installer;
        List<string>                _drps;

        CheckType                   _checktype;
        /// <summary>
        /// Set once an install starts or completes and never cleared here; it is handed to the
        /// caller's completion.
        /// </summary>
        bool                        _needResetup;
        Dictionary<string, bool>    _contentInstallList;   // key: id, val: isInstalled
        Action<bool, Dictionary<string, bool>> _completion;
        VSGContentsWindow           _contentsWindow;
        VCSLang                     _lang;
        /// <summary>
        /// Set when the wait window is cancelled; the background fetch then discards its result.
        /// </summary>
        bool                        _cancelByUser = false;
        string                      _deviceID;
        Dictionary<string, Component> _dictComponent;

        public VSGContentsManager(Dictionary<string, bool> contentInstallList, VCSLang lang, string deviceID, Dictionary<string, Component> dictComponent)
        {
            _service                = new VCSContentsService();
            _installer              = new VSGContentsInstaller(this);
            _contentInstallList     = contentInstallList;
            _lang                   = lang;
            _deviceID               = deviceID;
            _dictComponent          = dictComponent;
        }

        /// <summary>
        /// After this, contentsWindowInstall returns immediately and cancelling does nothing.
        /// </summary>
        void terminate()
        {
            _service = null;
            _installer = null;
        }

        /// <summary>
        /// For launch, the calling thread blocks during the server fetch and completion runs before
        /// this returns. For menu, ShowDialog blocks until the wait window closes, and completion
        /// is called from the dispatcher callback in waitWindowContentRendered.
        /// </summary>
        public void executeContentsCheck(CheckType checktype, List<string> drps, Window owner, Action<bool, Dictionary<string, bool>> completion)
        {
            _checktype          = checktype;
            _drps               = drps;
            switch (_checktype) {
                case CheckType.launch: {
                    var status = getContentsFromServer();
                    showContentsWindow(owner, status);
                    if (status == VSGContentsStatus.success) {
                        completion(_needResetup, _contentInstallList);
                    } else {
                        completion(false, null);
                    }
                }
                break;
                case CheckType.menu: {
                    _completion         = completion;

                    var w = new VSGWaitWindow(this);
                    w.Owner = owner;
                    w.messageLabel.Content = Resources.ContentList_Waiting;
                    w.ShowDialog();
                }
                break;
            }
        }

        void showContentsWindow(Window owner, VSGContentsStatus contentsStatus)
        {
            switch (contentsStatus)
            {
            case VSGContentsStatus.success:
                {
                    // ToList evaluates immediately, so statuses reflect the list before the new
                    // ids below are added.
                    var items = _service.products.Select(detail=>
                        {
                            var item = new VSGContentItem();
                            item.lang = _lang;
                            VSGInstallStatus status;

                            string id = detail.id.ToString();
                            if (_contentInstallList.ContainsKey(id)) {
                                if (_contentInstallList[id]) {
                                    status = new VSGInstallStatus(VSGInstallStatus.eVSGInstallStatus.installed);
                                }else {
                                    status = new VSGInstallStatus(VSGInstallStatus.eVSGInstallStatus.notInstalled);
                                }
                            }else {
                                status = new VSGInstallStatus(VSGInstallStatus.eVSGInstallStatus.notInstalled);
                            }
                            item.detail     = detail;
                            // Items that are not installed start checked.
                            item.IsChecked  = status.value == VSGInstallStatus.eVSGInstallStatus.notInstalled;
                            item.status     = status;

                            return item;
                        }).ToList();

                    // Ids the list does not know are recorded as not installed. At launch, the
                    // window is shown only when such new ids appear.
                    bool isNotimplementedContents = false;
                    foreach (var detail in _service.products) {
                        string id = detail.id.ToString();
                        if (!_contentInstallList.ContainsKey(id)) {
                            _contentInstallList[id] = false;
                            isNotimplementedContents = true; // コンテンツ一覧に、VSG5に未実装のコンテンツが存在する
                        }
                    }

                    if (_checktype == CheckType.menu || isNotimplementedContents) {
                        _contentsWindow = new VSGContentsWindow(this);
                        _contentsWindow.setContents(items);
                        _contentsWindow.Owner = owner;
                        _contentsWindow.ShowDialog();
                    }
                }
                break;
            case VSGContentsStatus.error:
                {
                    // VSG5にはネットワーク接続の判断がないため
                    // 毎回コンテンツ取得エラーとなるため
                    if (_checktype != CheckType.launch)
                    {
                        MessageBoxDeliverer.GeneralError(owner, Resources.ContentList_GettingInfomation_Error);
                    }
                }
                break;
            case VSGContentsStatus.cancelByUser:
                break;
            }
            // Runs after the modal window closes, on every status, including error and cancel.
            terminate();
        }

        VSGContentsStatus getContentsFromServer()
        {
            _service.countPerPage = 50; // without refine products ex5
            _service.drps = _drps;

            if (_service.getDataFromServer() == false) {
                return VSGContentsStatus.error;
            }

            // Checked only after a successful fetch, so a failed fetch reports error even if the
            // user cancelled.
            if (_cancelByUser) {
                return VSGContentsStatus.cancelByUser;
            }

            return VSGContentsStatus.success;
        }

        #region VSGWaitWindowDelegate

        /// <summary>
        /// The fetch runs on the thread pool, and Dispatcher.Invoke returns to the wait window's
        /// thread for the UI work. If the user cancelled in the meantime, the result is dropped and
        /// _completion is never called.
        /// </summary>
        public async void waitWindowContentRendered(VSGWaitWindow w)
        {
            await Task.Run(()=>{
                var contentsStatus = getContentsFromServer();

                w.Dispatcher.Invoke(new Action(()=>{
                    if (_cancelByUser == false) {
                        w.Close();
                        showContentsWindow(w.Owner, contentsStatus);

                        switch (contentsStatus)
                        {
                        case VSGContentsStatus.success:
                            _completion(_needResetup, _contentInstallList);
                            break;
                        default:
                            _completion(false, null);
                            break;
                        }
                    }
                }));
            });
        }

        public void waitWindowDidCancelByUser(VSGWaitWindow w)
        {
            _cancelByUser = true;
            w.Close();
        }

        #endregion

        #region VSGContentsWindowDelegate

        /// <summary>
        /// The installer is null after terminate, and then nothing is installed.
        /// </summary>
        public async Task contentsWindowInstall(VSGContentsWindow w, List<VCSContentDetail> products)
        {
            if (_installer == null)
                return;

            _needResetup = true;

            await _installer.install (products);
        }

        public void contentsWindowCancelInstall(VSGContentsWindow w)
        {
            if (_installer != null)
                _installer.cancel ();
        }

        #endregion

        #region VSGContentInstallerDelegate

        /// <summary>
        /// Installer callbacks can arrive off the UI thread, so the update is queued on the
        /// window's dispatcher.
        /// </summary>
        public void contentsInstallProgressNotification(VSGContentsInstaller presenter, float progress)
        {
            if (_contentsWindow != null)
            {
                _contentsWindow.Dispatcher.InvokeAsync (new Action (()=>{
                    _contentsWindow.progress = progress;
                }));
            }
        }

        /// <summary>
        /// Installed items become true and failed ones false; skipped items keep their previous
        /// entry.
        /// </summary>
        public void contentsInstallDidComplete(VSGContentsInstaller presenter, List<VSGInstallItem> items)
        {
            foreach (var item in items) {
                string key = string.Format ("{0}", item.detail.id);
                if (item.status.value != VSGInstallStatus.eVSGInstallStatus.skipped) {
                    _contentInstallList[key] = (item.status.value == VSGInstallStatus.eVSGInstallStatus.installed);
                }
            }

            _needResetup = true;

            if (_contentsWindow != null) {
                _contentsWindow.installDidCompleted (items);
            }
        }

        /// <summary>
        /// Returns null for a drp that has no component, which lets the installer try the product's
        /// next drp.
        /// </summary>
        public VCSContentDetailKey contentsInstallGetDetailKey(string drp)
        {
            if (!_dictComponent.ContainsKey(drp)) {
                return null;
            }
            var component = _dictComponent[drp];
            return new VCSContentDetailKey(component.serialNumber, component.id, _deviceID);
        }

        #endregion
    }
}
