/*
 * Keeps an in-memory list of named password definitions, each with a set of allowed passwords, and
 * answers whether a given password, or any of a list of saved ones, matches a definition. Names
 * are matched exactly, and the first definition with a name is the one used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace evbeRo.Items
{
    /// <summary>
    /// One named definition with its allowed passwords. The Locked flag is only stored here and is
    /// not checked by the matching code.
    /// </summary>
    public class SitePassword
    {
        private string mName = "";
        private List<String> mAllowedPasswords = new List<string>();
        private Boolean mLocked;
        public Boolean Locked
        {
            get { return this.mLocked; }
            set { this.mLocked = value; }
        }

        public String Name
        {
            get { return this.mName; }
            set { this.mName = value; }
        }

        public SitePassword(String name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Skips a password that already matches, so the list holds no exact duplicates.
        /// </summary>
        public void AddPassword(String pw)
        {
            if (!this.MatchPassword(pw))
            {
                this.mAllowedPasswords.Add(pw);
            }
        }

        public bool MatchPassword(String pw)
        {
            return this.mAllowedPasswords.Exists(x => x == pw);
        }
    }

    public class SitePasswords
    {
        private List<SitePassword> mPasswords = new List<SitePassword>();
        private List<String> mSavedPasswordForSite = new List<String>();
        public List<String> SavedPasswordForSite
        {
            get { return mSavedPasswordForSite; }
            set { this.mSavedPasswordForSite = value; }
        }

        public Boolean MatchPassword(String key, String password)
        {
            var site_password = this.FindPassword(key);
            // Returns false both when the key names no definition and when the password is not
            // allowed for it.
            return (site_password != null && site_password.MatchPassword(password));
        }

        /// <summary>
        /// Returns true if any entry of SavedPasswordForSite is allowed by the named definition. An
        /// unknown name or an empty saved list gives false.
        /// </summary>
        public Boolean SavedPasswordInDefinitions(String passwordDefinition)
        {
            var password = this.FindPassword(passwordDefinition);
            if (password == null)
            {
                return false;
            }

            foreach (string saved_password in this.SavedPasswordForSite)
            {
                if (password.MatchPassword(saved_password))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null, not the existing item, when the name is already defined. Callers must use
        /// FindPassword to reach an existing definition.
        /// </summary>
        public SitePassword CreatePassword(String passwordName)
        {
            SitePassword new_item = null;
            if (this.FindPassword(passwordName) == null)
            {
                new_item = new SitePassword(passwordName);
                this.mPasswords.Add(new_item);
            }

            return new_item;
        }

        public SitePassword FindPassword(String passwordDefinition)
        {
            // Compares names with ordinal equality and returns null when nothing matches.
            return this.mPasswords.Where(q => q.Name == passwordDefinition).FirstOrDefault();
        }
    }
}
