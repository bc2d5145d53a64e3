using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FluentValidation.Results;
using Dorridex.Models;
using Dorridex.Resources;
using Dorridex.Validations;
using Dorridex.Views;
using Xamarin.Forms;

namespace Dorridex.ViewModels
{
    /// <summary>
    /// Edit-profile form state kept in one IUser instance; every setter writes straight into that
    /// user and then raises change notifications for the derived properties that read it, because
    /// those properties have no fields of their own.
    /// </summary>
    public class EditProfileViewModel : ViewModelBase
    {
        private IUser _user;
        /// <summary>
        /// Each command field starts null and is filled on first read of its property, so the same
        /// Command instance is reused afterwards.
        /// </summary>
        private ICommand _setManCommand;
        private ICommand _setWomanCommand;
        private ICommand _okCommand;
        private Color _unselectedColor;
        /// <summary>
        /// Both colours also serve as field backgrounds: the selected colour marks a filled field
        /// and the unselected one an empty field.
        /// </summary>
        private Color _selectedColor;

        public ImageSource Image { get; set; }

        public string Name
        {
            get
            {
                return _user.FirstName;
            }
            set
            {
                _user.FirstName = value;
                // Name, IsProfileFilled and NameBackgroundColor all read _user.FirstName, so each
                // must be raised here or bound views keep showing stale values.
                OnPropertyChanged("Name");
                OnPropertyChanged("IsProfileFilled");
                OnPropertyChanged("NameBackgroundColor");
            }
        }

        public string Age
        {
            get
            {
                // A default age of 0 shows as an empty entry rather than "0"; a stored negative
                // age such as -3 is also shown empty.
                if (_user.Age <= 0)
                {
                    return string.Empty;
                }
                return _user.Age.ToString();
            }
            set
            {
                int age;

                // Text that does not parse, such as "" or "12a", is dropped with no notification,
                // so clearing the entry keeps the last parsed age in _user.
                if (!int.TryParse(value, out age))
                {
                    return;
                }
                _user.Age = age;

                OnPropertyChanged("Age");
                OnPropertyChanged("IsProfileFilled");
                OnPropertyChanged("AgeBackgroundColor");
            }
        }

        public GenderType Gender
        {
            get
            {
                return _user.Gender;
            }
            set
            {
                _user.Gender = value;

                OnPropertyChanged("Gender");
                OnPropertyChanged("ManButtonColor");
                OnPropertyChanged("WomanButtonColor");
                OnPropertyChanged("IsProfileFilled");
            }
        }

        public bool IsProfileFilled
        {
          get
          {
            // A name of only spaces counts as filled here, while NameBackgroundColor treats it as
            // empty because it uses IsNullOrWhiteSpace.
            return !String.IsNullOrEmpty(_user.FirstName) && _user.Age > 0 && _user.Gender != GenderType.Undefined;
          }
        }
        public Color ManButtonColor
        {
            get
            {
                // With GenderType.Undefined neither this nor WomanButtonColor returns the selected
                // colour, so both buttons look unselected.
                if (_user.Gender == GenderType.Man)
                {
                    return _selectedColor;
                }
                else
                {
                    return _unselectedColor;
                }
            }
        }

        public Color WomanButtonColor
        {
            get
            {
                if (_user.Gender == GenderType.Woman)
                {
                    return _selectedColor;
                }
                else
                {
                    return _unselectedColor;
                }
            }
        }

        public ICommand SetManCommand
        {
            get
            {
                return _setManCommand
                        ?? (_setManCommand = new Command(() =>
                        {
                          // Setting through the Gender property rather than _user raises the
                          // button colour and IsProfileFilled notifications.
                          Gender = GenderType.Man;
                        }
                        ));
            }
        }

        public Color NameBackgroundColor
        {
          get
            {
                if (!string.IsNullOrWhiteSpace(_user.FirstName))
                {
                    return _selectedColor;
                }
                else
                {
                    return _unselectedColor;
                }
            }
        }


        public Color AgeBackgroundColor
        {
           get
            {
                if (_user.Age <= 0 )
                {
                    return _unselectedColor;
                }
                else
                {
                    return _selectedColor;
                }
            }
        }

        public ICommand SetWomanCommand
        {
            get
            {
                return _setWomanCommand
                        ?? (_setWomanCommand = new Command(() =>
                        {
                          Gender = GenderType.Woman;
                        }
                        ));
            }
        }

        public ICommand OkCommand
        {
            get
            {
                return _okCommand
                        ?? (_okCommand = new Command(async () =>
                        {
                          // When validation fails, the popup has already been shown and the page
                          // stays open with no caching or navigation.
                          var isSuccess = await ValidateAgeFirstNameAsync();
                          if (isSuccess)
                          {
                            // The user is stored under the key "TempUser" before SignUpView is
                            // pushed.
                            Cache.AddToCache("TempUser", _user);
                            await NavigationService.PushAsync(new SignUpView());
                          }
                        }
                        ));
            }
        }

        async Task<bool> ValidateAgeFirstNameAsync()
        {
            var validator = new UserValidator();
            var result = validator.Validate(_user);
            if (result.IsValid)
            {
                return true;
            }
            else
            {
              // Each error message is followed by a newline, so errors "A" and "B" become "A\nB\n"
              // in one popup.
              await PopupService.ShowPopupAsync(Strings.WarningTitle,result.Errors.Select(p => p.ErrorMessage).Aggregate("", (agg,error)=> agg= agg + error + Environment.NewLine), Strings.OK);
              return false;
            }


        }

        public EditProfileViewModel():  base()
        {
            // Each load of Image gets its own stream of the cropped image, as the loader disposes
            // the one it reads.
            Image = ImageSource.FromStream(() => PlatformServices.ImageToStream("CroppedImage").Result);
            // NewInstance gives every view model its own user object rather than a shared one.
            _user = DependencyService.Get<IUser>(DependencyFetchTarget.NewInstance);

            // These defaults are set before any editing, so the validator and the cached user
            // always carry them.
            _user.IsActive = true;
            _user.Category = UserCategoryType.Normal;
            // Both colours must be loaded here, before any colour getter is read by a binding.
            _selectedColor = (Color)(ApplicationResource["ProfileInfoFilledColor"]);
            _unselectedColor = (Color)(ApplicationResource["MainPageButtonUnselectedColor"]);
        }

    }
}
