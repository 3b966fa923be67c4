/*
 * Shows one social sign-in method to the UI as bindable properties and passes sign-in and sign-out
 * requests to the platform manager. The constructor fixes the auth method and looks up its icon
 * once. SignedIn and Username are only refreshed when Update is called, so the owner must call
 * Update again and again to keep them current.
 */
using UnityEngine;
using Slash.Unity.DataBind.Core.Data;
using Melnovia;

namespace IdleRocket
{
    public class AuthContext : Context
    {
        public AuthContext(string authMethod)
        {
            AuthMethod = authMethod;
            // This must follow the AuthMethod assignment, because the icon lookup reads the
            // AuthMethod property that was just set.
            SignInIcon = MelnoviaMain.Instance.PlatformManager.SignInIcon(AuthMethod);
        }

        private readonly Property<string> authMethodProperty = new Property<string>();

        public string AuthMethod
        {
            get { return this.authMethodProperty.Value; }
            set { this.authMethodProperty.Value = value; }
        }

        private readonly BoolProperty signedInProperty = new BoolProperty();

        public bool SignedIn
        {
            get { return this.signedInProperty.Value; }
            set { this.signedInProperty.Value = value; }
        }

        private readonly Property<string> usernameProperty = new Property<string>();

        public string Username
        {
            get { return this.usernameProperty.Value; }
            set { this.usernameProperty.Value = value; }
        }

        private readonly Property<string> signInIconProperty = new Property<string>();

        public string SignInIcon
        {
            get { return this.signInIconProperty.Value; }
            set { this.signInIconProperty.Value = value; }
        }

        public virtual void Update()
        {
            SignedIn = MelnoviaMain.Instance.PlatformManager.IsSignedInWithAuthMethod(AuthMethod);
            // Username comes from the platform manager as a whole and not from AuthMethod, so it
            // is refreshed even when this method is signed out.
            Username = MelnoviaMain.Instance.PlatformManager.Username;
        }

        public void ToggleSignInOut()
        {
            // The branch uses SignedIn as of the most recent Update, not a fresh query to the
            // platform manager.
            if (SignedIn)
                OnSignOut();
            else
                OnSignIn();
        }

        public void OnSignIn()
        {
            MelnoviaMain.Instance.PlatformManager.SocialSignIn(AuthMethod);
        }

        public void OnSignOut()
        {
            MelnoviaMain.Instance.PlatformManager.SocialSignOut(AuthMethod);
        }
    }
}
