/*
 * Login window offering QQ, WeChat and guest sign-in through the registered LoginManager, which is
 * looked up on each click rather than cached. Third-party logins close the window once their
 * callback arrives. On success they may also offer to bind an existing guest session to the new
 * account. Guest login asks for confirmation first. Every path does nothing when no LoginManager
 * is registered.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rebellion
{
    /// <summary>
    /// 登陆界面
    /// </summary>
    public class LoginUI : WindowBase
    {
        /// <summary>
        /// qqbuttonobj
        /// </summary>
        private GameObject _QQbtnobj;

        /// <summary>
        /// 开始
        /// </summary>
        private void Start()
        {
            // The QQ button is taken by position as the third child of Buttons, so reordering that
            // hierarchy changes which object is toggled.
            _QQbtnobj = this.transform.Find("Buttons").GetChild(2).gameObject;
            // Shown only when a LoginManager is registered and the current login type is EWAN;
            // otherwise hidden.
            if (ModuleLocator.Get<LoginManager>() != null && LoginManager.CurrentLoginType == LoginType.EWAN)
            {
                _QQbtnobj.SetActive(true);
            }
            else
            {
                _QQbtnobj.SetActive(false);
            }
        }

        /// <summary>
        /// 点击qq
        /// </summary>
        public void ClickQQ()
        {
            LoginManager loginManager = ModuleLocator.Get<LoginManager>();
            if (loginManager != null)
            {
                loginManager.LoginThirdParty(LoginPlatform.QQ, (success) =>
                {
                    if (success)
                    {
                        ShowGuestToAccon();
                    }
                    // Runs after a failure too, so the window closes whatever the outcome.
                    CloseWindow();
                });
            }

        }

        /// <summary>
        /// 点击微信
        /// </summary>
        public void ClickWeChat()
        {
            LoginManager loginManager = ModuleLocator.Get<LoginManager>();
            if (loginManager != null)
            {
                loginManager.LoginThirdParty(LoginPlatform.WEIXIN, (success) =>
                {
                    if (success)
                    {
                        ShowGuestToAccon();
                    }

                    CloseWindow();
                });
            }
        }

        private void ShowGuestToAccon()
        {
            // No prompt appears without a non-empty guest session, since there is nothing to
            // merge.
            if (!string.IsNullOrEmpty(LoginManager.GuestSession))
            {
                var popup = Popup.Create(LocalizationManager.Translate("guest_bind_tip"));
                popup.AddAction(LocalizationManager.Translate("button_ok"), () =>
                {
                    LoginManager loginManager = ModuleLocator.Get<LoginManager>();
                    if (loginManager != null)
                    {
                        loginManager.MergeGuestAccount(() =>
                        {
                            Toast.Create("绑定成功.").CloseOnTouch = true;
                        });
                    }
                });
                popup.AddAction(LocalizationManager.Translate("button_cancel"), () => { });
            }
        }

        /// <summary>
        /// 点击游客登陆
        /// </summary>
        public void ClickGuest()
        {
            var popup = Popup.Create(LocalizationManager.Translate("guest_login_tip"));
            popup.AddAction(LocalizationManager.Translate("button_ok"), () =>
            {
                LoginManager loginManager = ModuleLocator.Get<LoginManager>();
                if (loginManager != null)
                {
                    loginManager.LoginAsGuest((success) =>
                    {
                        // The success flag is ignored here, so the window closes either way.
                        CloseWindow();
                    });
                }
            });
            popup.AddAction(LocalizationManager.Translate("button_cancel"), () => { });
        }
    }

}
