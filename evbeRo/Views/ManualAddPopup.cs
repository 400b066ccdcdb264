/*
 * Builds a popup form for entering a new connection entry (name, IP, port, password) or editing an
 * existing EG2 passed to the constructor. Create lays out a title, the input rows and OK/Cancel
 * buttons. It wires every entry's TextChanged so Validate enables OK only while name, IP and port
 * are filled, and chains Completed events so Return moves focus from name to IP to port to
 * password. The port text is filtered to digits and capped at 65535. On OK, an edited EG2 receives
 * the form values before HandleOK runs; the values are also exposed through read-only properties.
 */
using System;
using Xamarin.Forms;
using evbeRo.Items;

namespace evbeRo.Views
{
    /// <summary>
    /// Derives from PopupViewBase, which supplies OnShow, HandleOK and HandleCancel; the popup is a
    /// vertical stack, since Create sets Orientation and adds each row to Children.
    /// </summary>
    public class ManualAddPopup : PopupViewBase
    {
        private EntrySelectOnFocus mNameEntry;
        private EntrySelectOnFocus mIPString;
        private EntrySelectOnFocus mPort;
        /// <summary>
        /// Mirrors the password entry's text and is updated by PasswordEntry_TextChanged; it starts
        /// empty, so PasswordString returns an empty string until that entry changes.
        /// </summary>
        private string mPasswordString = "";
        private EntrySelectOnFocus mPasswordEntry = null;
        private Button mOKButton;

        private Color mBackColor = Color.FromRgba(50, 50, 50, 200);
        /// <summary>
        /// Null when the parameterless constructor is used. When set, Create prefills the fields
        /// from it and OKButton_Clicked writes the edited values back into this same object.
        /// </summary>
        private EG2 mEG2ForEditing;

        public string NameString { get { return mNameEntry.Text; } }
        public string IPString { get { return mIPString.Text; } }
        /// <summary>
        /// Returns -1 when the port field is empty, otherwise the parsed text, e.g. "8080" gives
        /// 8080; ValidateNumericEntry keeps that text to digits no larger than 65535.
        /// </summary>
        public int Port { get { return mPort.Text.Length > 0 ? int.Parse(mPort.Text) : -1; } }
        public string PasswordString { get { return mPasswordString; } }
        public EG2 EG2ForEditing { get { return mEG2ForEditing; } }

        /// <summary>
        /// Enables OK only when name, IP and port each have at least one character; the password is
        /// optional. It returns early while the OK button has not yet been created in Create.
        /// </summary>
        private void Validate()
        {
            if (mOKButton == null)
                return;

            mOKButton.IsEnabled = mNameEntry.Text != null && mNameEntry.Text.Length > 0 &&
            mIPString.Text != null && mIPString.Text.Length > 0 &&
                                  mPort.Text != null && mPort.Text.Length > 0;
        }

        public ManualAddPopup(EG2 eg2)
        {
            // Must be assigned before Create runs, because Create reads it for the title text and
            // the prefilled values.
            mEG2ForEditing = eg2;
            Create();
        }

        public ManualAddPopup()
        {
            Create();
        }

        /// <summary>
        /// Uses the default keyboard, unlike the numeric port entry, and attaches no character
        /// filter, so Validate only checks that the IP text is non-empty.
        /// </summary>
        EntrySelectOnFocus CreateIPField()
        {
            var ip = new EntrySelectOnFocus
            {
                Keyboard = Keyboard.Default,
                Placeholder = "IP",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 270,
                FontSize = 12
            };

            return ip;
        }

        /// <summary>
        /// Lays out the title, the name row, the IP row, a shared port-and-password row and, last,
        /// the OK/Cancel row, which EndAndExpand pushes to the bottom of the fixed 210-high popup.
        /// </summary>
        private void Create()
        {
            Orientation = StackOrientation.Vertical;
            Padding = new Thickness(5, 5, 5, 5);
            BackgroundColor = Color.FromRgba(50, 50, 50, 160);
            HeightRequest = 210;
            WidthRequest = 290;
            VerticalOptions = LayoutOptions.Center;
            HorizontalOptions = LayoutOptions.Center;

            // Shows "Manual Entry" for a new entry, or "Modify " followed by the display name when
            // editing.
            var popupTitleLabel = (new Label
            {
                Text = (mEG2ForEditing == null) ? "Manual Entry" : "Modify " + mEG2ForEditing.DisplayName,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            });
            Children.Add(popupTitleLabel);

            var nameLabel = new Label
            {
                Text = "Name",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 12
            };
            
            mNameEntry = new EntrySelectOnFocus
            {
                Placeholder = "Name",
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 250,
                FontSize = 12
            };
            mNameEntry.TextChanged += MNameEntry_TextChanged;
            mNameEntry.Completed += MNameEntry_Completed;

            var nameEntryStack = (new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children = { nameLabel, mNameEntry }
            });

            Children.Add(nameEntryStack);

            var ipLabel = new Label
            {
                Text = "IP",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12
            };

            mIPString = CreateIPField();
            mIPString.Completed += MIPString_Completed;
            mIPString.TextChanged += IpEntry_TextChanged;

            var ip4ButtonRow = (new StackLayout {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill,
                Children = { ipLabel, mIPString}
            });

            Label portLabel = new Label
            {
                Text = "Pt",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12
            };

            mPort = new EntrySelectOnFocus
            {
                Keyboard = Keyboard.Numeric,
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 60,
                FontSize = 12,
                Placeholder = "Port",
                HorizontalTextAlignment = TextAlignment.Center
            };
            mPort.Completed += MPort_Completed;
            mPort.TextChanged += PortEntry_TextChanged;

            // The port label and entry created above are not placed in this IP row; they go into
            // the password row built next.
            Children.Add(ip4ButtonRow);

            var pwButtonRow = (new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Fill
            });

            var pwLabel = new Label
            {
                Text = "P/W",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12
            };

            mPasswordEntry = (new EntrySelectOnFocus
            {
                TextColor = Color.White,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Placeholder = "Password",
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 170,
                IsPassword = true,
                FontSize = 12
            });
            mPasswordEntry.TextChanged += PasswordEntry_TextChanged;

            pwButtonRow.Children.Add(portLabel);
            pwButtonRow.Children.Add(mPort);
            pwButtonRow.Children.Add(pwLabel);
            pwButtonRow.Children.Add(mPasswordEntry);

            Children.Add(pwButtonRow);

            mOKButton = new Button
            {
                Text = "OK",
                HeightRequest = 40,
                WidthRequest = 100,
                TextColor = Color.Black,
                BackgroundColor = Color.LightGray
            };
            mOKButton.Clicked += OKButton_Clicked;
            var cancelButton = new Button
            {
                Text = "Cancel",
                HeightRequest = 40,
                WidthRequest = 100,
                TextColor = Color.Black,
                BackgroundColor = Color.LightGray
            };
            cancelButton.Clicked += CancelButton_Clicked;

            var okAndCancelStack = (new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.EndAndExpand
            });
            okAndCancelStack.Children.Add(mOKButton);
            okAndCancelStack.Children.Add(cancelButton);
            Children.Add(okAndCancelStack);

            // Prefilling runs after all handlers are attached, so each Text assignment raises
            // TextChanged. The password assignment updates mPasswordString, and the port text
            // passes through the digit filter and clamp.
            if (mEG2ForEditing != null)
            {
                mNameEntry.Text = mEG2ForEditing.DisplayName;
            }

            if (mEG2ForEditing != null)
            {
                mPasswordEntry.Text = mEG2ForEditing.Password;
            }

            if (mEG2ForEditing != null)
            {
                mPort.Text = mEG2ForEditing.Port.ToString();
            }

            if (mEG2ForEditing != null)
            {
                mIPString.Text = mEG2ForEditing.IP;
            }

            // Covers the new-entry case, where no TextChanged has fired: OK starts disabled while
            // the fields are empty.
            Validate();
        }

        /// <summary>
        /// Return in the IP field moves focus to the port field; together with the other Completed
        /// handlers this gives the order name, IP, port, password.
        /// </summary>
        private void MIPString_Completed(object sender, EventArgs e)
        {
            mPort.Focus();
        }

        private void MNameEntry_Completed(object sender, EventArgs e)
        {
            mIPString.Focus();
        }

        private void MIP4_Completed(object sender, EventArgs e)
        {
            mPort.Focus();
        }

        private void MPort_Completed(object sender, EventArgs e)
        {
            mPasswordEntry.Focus();
        }

        /// <summary>
        /// Overrides the base show hook to put focus on the first field.
        /// </summary>
        public override void OnShow()
        {
            mNameEntry.Focus();
        }

        private void MNameEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        /// <summary>
        /// True if newChar occurs anywhere in allowedChars; e.g. '7' is in "1234567890" and is
        /// allowed, while '.' is not.
        /// </summary>
        private bool IsCharAllowed(char newChar, string allowedChars)
        {
            return (allowedChars.IndexOfAny(new char[] { newChar }) != -1);
        }

        private void PortEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Restricts the port to digits and a maximum of 65535 before rechecking the OK button.
            ValidateNumericEntry(sender, e, "1234567890", 65535);
            Validate();
        }

        private void PasswordEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            mPasswordString = e.NewTextValue;
            Validate();
        }

        /// <summary>
        /// Rejects the whole new text and restores the previous text if any character is outside
        /// allowedChars. Otherwise, when max is not negative, it caps the number at max. An empty
        /// or null value returns at once, so the field can always be cleared.
        /// </summary>
        private void ValidateNumericEntry(object sender, TextChangedEventArgs e, string allowedChars, int max = -1)
        {
            if (e.NewTextValue == null || e.NewTextValue.Length == 0)
                return;

            var isAllowed = true;
            var text = e.NewTextValue;
            for (var i = 0; i < text.Length; i++)
            {
                var c = text[i];
                if (!IsCharAllowed(c, allowedChars))
                {
                    isAllowed = false;
                    break;
                }
            }

            // Assigning Text here raises TextChanged again, so the restored value passes through
            // this check once more.
            if (!isAllowed)
            {
                ((Entry)sender).Text = e.OldTextValue;

                // For the port field, a rejected character such as a dot or a space also moves
                // focus on to the password entry.
                if (sender == mPort)
                    mPasswordEntry.Focus();
            }
            else
            {
                if (max >= 0)
                {
                    try
                    {
                        // Example: "70000" parses above 65535 and is replaced by "65535". Digits
                        // too many for an int, such as "99999999999", make int.Parse throw, and
                        // the catch restores the previous text instead.
                        if (int.Parse(e.NewTextValue) > max)
                        {
                            ((Entry)sender).Text = max.ToString();
                        }
                    }
                    catch (Exception)
                    {
                        ((Entry)sender).Text = e.OldTextValue;
                    }
                }
            }
        }

        private void IpEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            Validate();
        }

        /// <summary>
        /// When editing, copies IP, password, port and name into the existing EG2 before HandleOK.
        /// OK is only enabled with a non-empty port, so the -1 that Port gives for an empty field
        /// is not written through this path. For a new entry nothing is written here; the values
        /// stay readable through the public properties.
        /// </summary>
        private void OKButton_Clicked(object sender, EventArgs e)
        {
            if (mEG2ForEditing != null)
            {
                mEG2ForEditing.IP = mIPString.Text;
                mEG2ForEditing.Password = PasswordString;
                mEG2ForEditing.Port = Port;
                mEG2ForEditing.DisplayName = NameString;
            }

            HandleOK(sender, e);
        }

        /// <summary>
        /// Leaves any edited EG2 untouched and passes control to the base cancel handling.
        /// </summary>
        private void CancelButton_Clicked(object sender, EventArgs e)
        {
            HandleCancel(sender, e);
        }
    }
}
