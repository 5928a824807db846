/*
 * Binds a registration form to a shared RegisterAccountData instance. Each form property reads and
 * writes straight through to that object and raises change notifications, so the data object
 * always holds the current input. Setters for the fields that gate submission also re-raise
 * CanSubmit, so a bound submit control can enable itself once every required value is present.
 * Commands fill in a generated password, open the terms and privacy pages, and call Submit on the
 * data object.
 */
using System.ComponentModel.DataAnnotations;
using FenvaTix.App.Base.Helpers;
using FenvaTix.App.Base.Views.Login;
using FenvaTix.Base.Student;
using Mopups.Services;
using static FenvaTix.App.Base.Views.Login.RegisterPageBase;

namespace FenvaTix.App.Base.Views.Login;

public class RegisterAccountPageBase : ContentPage
{
    /// <summary>
    /// Held by reference and never replaced, so the caller that passed it in sees every edit made
    /// through this page.
    /// </summary>
    protected readonly RegisterAccountData _registerAccountData;
    public RegisterAccountPageBase(RegisterAccountData registerAccountData)
    {
        _registerAccountData = registerAccountData;
    }

    /// <summary>
    /// Expression-bodied, so every read builds a new Command instance. The chained assignment gives
    /// both fields the same generated value so they match, and revealing the password lets the user
    /// see what was generated.
    /// </summary>
    public Command GeneratePassword => new Command(() =>
    {
        Password = ConfirmPassword = TextUtil.GeneratePassword(10);
        ShowPassword = true;
    });

    public Command ShowTerms => new Command(async () =>
         await Launcher.Default.OpenAsync("https://www.registration-portal.example/terms"));

    public Command ShowPrivacyPolicy => new Command(async () =>
         await Launcher.Default.OpenAsync("https://www.registration-portal.example/privacy"));

    /// <summary>
    /// Guards against a second tap sending another request while the first is pending.
    /// </summary>
    private bool _ClickLock = false;

    /// <summary>
    /// The flag is set before the await and cleared after it, so taps that arrive while Submit is
    /// still running return at once instead of starting a second submission.
    /// </summary>
    public virtual Command OnSubmitClicked => new Command(async () =>
    {
        if (_ClickLock)
            return;

        _ClickLock = true;
        await _registerAccountData.Submit();
        _ClickLock = false;
    });

    /// <summary>
    /// Null or empty input is rejected before the attribute check runs.
    /// </summary>
    public bool IsValidEmail(string email)
    {
        return !string.IsNullOrEmpty(email) && new EmailAddressAttribute().IsValid(email);
    }
    /// <summary>
    /// Only presence is checked here: whitespace-only text counts as empty, and both consent flags
    /// must be true.
    /// </summary>
    public virtual bool CanSubmit => !string.IsNullOrWhiteSpace(FirstName) &&
                                    !string.IsNullOrWhiteSpace(LastName) &&
                                    !string.IsNullOrWhiteSpace(Email) &&
                                    !string.IsNullOrWhiteSpace(Password) &&
                                    !string.IsNullOrWhiteSpace(ConfirmPassword) &&
                                    TermsAccepted &&
                                    PrivacyPolicyAccepted;
    
    /// <summary>
    /// Each setter writes through, notifies its own name, then notifies CanSubmit.
    /// </summary>
    public string FirstName
    {
        get => _registerAccountData.FirstName;
        set
        {
            _registerAccountData.FirstName = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanSubmit));
        }
    }

    public string LastName
    {
        get => _registerAccountData.LastName;
        set
        {
            _registerAccountData.LastName = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanSubmit));
        }
    }

    public string Email
    {
        get => _registerAccountData.Email;
        set
        {
            _registerAccountData.Email = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanSubmit));
        }
    }

    public string Password
    {
        get => _registerAccountData.Password;
        set
        {
            _registerAccountData.Password = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanSubmit));
        }
    }

    public string ConfirmPassword
    {
        get => _registerAccountData.ConfirmPassword;
        set
        {
            _registerAccountData.ConfirmPassword = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanSubmit));
        }
    }

    /// <summary>
    /// Not part of CanSubmit, so only its own change is raised.
    /// </summary>
    public bool ShowPassword
    {
        get => _registerAccountData.ShowPassword;
        set
        {
            _registerAccountData.ShowPassword = value;
            OnPropertyChanged();
        }
    }

    public bool TermsAccepted
    {
        get => _registerAccountData.TermsAccepted;
        set
        {
            _registerAccountData.TermsAccepted = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanSubmit));
        }
    }

    public bool PrivacyPolicyAccepted
    {
        get => _registerAccountData.PrivacyPolicyAccepted;
        set
        {
            _registerAccountData.PrivacyPolicyAccepted = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(CanSubmit));
        }
    }
}
