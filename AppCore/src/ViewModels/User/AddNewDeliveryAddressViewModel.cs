/*
 * Collects a delivery address from form fields, checks it, and hands it back to the caller as a
 * DeliveryAddress. The constructor gives the shared contactless rules object its two localized
 * banner texts, and Init loads the brand so the rules object learns the API limit for delivery
 * instructions. The visibility and limit properties are read straight from that rules object. The
 * add command builds the address from the trimmed instructions, plus the contactless text when
 * that option is on, and a formatted zip code. It then publishes the finished message and returns
 * the address, with ValidateForm passed alongside as its validator.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AppCore.Configuration;
using AppCore.Data.Logic;
using AppCore.Extensions;
using AppCore.Logging;
using AppCore.Services;
using AppCore.ViewModels.Base;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MibeRex;
using MibeRex.Entities;


namespace AppCore.ViewModels.User
{
    public class AddNewDeliveryAddressViewModel : ViewModelBase, IReturn<DeliveryAddress>
    {
        public class NavigationParameters : SubViewModelParametersBase { }
        /// <summary>
        /// Error codes sent with each validation failure so the view can tell which field failed.
        /// Both zip code checks share InvalidZipCode.
        /// </summary>
        public const int InvalidStreetAddress = 100;
        public const int InvalidZipCode = 200;
        public const int InvalidCity = 300;
        public const int InvalidDeliveryInstructions = 400;

        private readonly ISearchService _searchService;

        /// <summary>
        /// The view model writes banner texts and the API length limit into this object, and reads
        /// visibility flags, limits and the contactless text back from it.
        /// </summary>
        private IContactlessDeliveryRules _contactlessDeliveryRules;

        private string _streetAddress;
        private string _building;
        private string _city;
        private string _zipCode;
        private string _specialInstructions;
        private bool _contactlessDelivery = false;
        private ICommand _registerDeliveryBannerDisplayedCommand;
        private ICommand _addNewDeliveryAddressCommand;

        public AddNewDeliveryAddressViewModel(
            IMvxMessenger messenger,
            IBasketService basketService,
            IAppConfiguration configuration,
            IUserService userService,
            ILogger logger,
            IAnalyticsDispatcher analyticsEngine,
            ISearchService searchService,
            IContactlessDeliveryRules contactlessDeliveryRules) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
        {
            this._searchService = searchService;
            this._contactlessDeliveryRules = contactlessDeliveryRules;
            // Both banner texts are stored on the rules object, and
            // ContactlessDeliveryBannerMessage later reads its BannerMessage.
            _contactlessDeliveryRules.CheckboxBannerMessage = Language.GetText("AddNewDeliveryAddress_ContactlessDeliveryBanner_CheckboxMessage");
            _contactlessDeliveryRules.ManualBannerMessage = Language.GetText("AddNewDeliveryAddress_ContactlessDeliveryBanner_ManualMessage");
        }

        public async Task Init(NavigationParameters parameters)
        {
            // The brand fetch runs in Task.Run inside SafeOperation, with InitResultSuccess passed
            // as the success callback.
            await SafeOperation(Task.Run(async () => {
                try
                {
                    Brand brand = await _searchService.GetBrand();
                    _contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = brand.DeliveryInstructionsMaxLength;
                }
                catch (Exception e)
                {
                    // Any failure while loading the brand sets the API limit to 0 and is caught
                    // here, so the wrapped task still completes normally.
                    _contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = 0;
                }
            }), onSuccess: InitResultSuccess);
            // Runs only after the brand load has been awaited.
            InitSubViewModel(parameters);
        }

        public string StreetAddress
        {
            get => _streetAddress;
            set
            {
                _streetAddress = value;
                RaisePropertyChanged(() => StreetAddress);
            }
        }

        public string Building
        {
            get => _building;
            set
            {
                _building = value;
                RaisePropertyChanged(() => Building);
            }
        }

        public string City
        {
            get => _city;
            set
            {
                _city = value;
                RaisePropertyChanged(() => City);
            }
        }

        public string ZipCode
        {
            get => _zipCode;
            set
            {
                _zipCode = value;
                RaisePropertyChanged(() => ZipCode);
            }
        }

        public string SpecialInstructions
        {
            get => _specialInstructions;
            set
            {
                _specialInstructions = value;
                RaisePropertyChanged(() => SpecialInstructions);
            }
        }

        public bool ContactlessDelivery
        {
            get => _contactlessDelivery;
            set => SetProperty(ref _contactlessDelivery, value);

        }

        /// <summary>
        /// This limit applies to what the user types. The rules object derives it from the API
        /// limit, leaving room for the appended contactless text while the checkbox is shown.
        /// </summary>
        public int DeliveryInstructionsMaxLength => _contactlessDeliveryRules.DeliveryInstructionsMaxUserLength;

        /// <summary>
        /// These getters have no backing field, so each read returns the rules object's current
        /// value.
        /// </summary>
        public bool ShowDeliveryInstructions => _contactlessDeliveryRules.ShowDeliveryInstructionsInput;

        public bool ShowContactlessDeliveryCheckbox => _contactlessDeliveryRules.ShowCheckbox;

        public bool ShowContactlessDeliveryBanner => _contactlessDeliveryRules.ShowBanner;

        public string ContactlessDeliveryBannerMessage => _contactlessDeliveryRules.BannerMessage;

        public string ContactlessDeliveryRequest => _contactlessDeliveryRules.ContactlessDeliveryInstructions;

        /// <summary>
        /// Created on first access and cached. Running it tells the rules object that the banner
        /// has been viewed.
        /// </summary>
        public ICommand RegisterDeliveryBannerDisplayedCommand => this._registerDeliveryBannerDisplayedCommand ?? (_registerDeliveryBannerDisplayedCommand = new MvxCommand(() =>
        {
            _contactlessDeliveryRules.RegisterBannerViewed();
        }));

        public ICommand AddNewDeliveryAddressCommand => _addNewDeliveryAddressCommand ?? (_addNewDeliveryAddressCommand = ValidatedCommand(() =>
        {
            // If SpecialInstructions is null this is null, and the += below then yields only the
            // contactless text. For example, "  Ring bell " with contactless on becomes "Ring
            // bell" followed by the contactless text.
            string instructions = SpecialInstructions?.Trim();
            if (ContactlessDelivery)
                instructions += _contactlessDeliveryRules.ContactlessDeliveryInstructions;

            var newAddress = new DeliveryAddress
            {
                StreetAddress = StreetAddress,
                Building = Building,
                City = City,
                ZipCode = ZipCode.FormatZipCode(),
                SpecialInstructions = instructions
            };
            // The finished message is published before ReturnResult hands the new address back.
            PublishCommandFinishedMessage();
            ReturnResult(newAddress);
        }, ValidateForm));

        /// <summary>
        /// A new command is created on every read rather than cached.
        /// </summary>
        public ICommand ToggleContactlessDeliveryCommand => new MvxCommand(() => ContactlessDelivery = !ContactlessDelivery);

        
        private CommandValidationResult ValidateForm()
        {
            // Records the add command as current so failures are attributed to it.
            CurrentCommand = AddNewDeliveryAddressCommand;
            // The checks run in a fixed order (street, city, blank zip, zip format, instruction
            // length), and only the first failure is reported.
            if (string.IsNullOrWhiteSpace(StreetAddress))
                return CommandValidationFailure(Language.GetText("AddNewDeliveryAddress_Error_MissingStreet"), InvalidStreetAddress);

            if (string.IsNullOrWhiteSpace(City))
                return CommandValidationFailure(Language.GetText("AddNewDeliveryAddress_Error_MissingCity"), InvalidCity);

            if (string.IsNullOrWhiteSpace(ZipCode))
                return CommandValidationFailure(Language.GetText("AddNewDeliveryAddress_Error_MissingZipCode"), InvalidZipCode);

            if (!ZipCode.IsValidZipCode())
                return CommandValidationFailure(Language.GetText("AddNewDeliveryAddress_Error_InvalidZipCode"), InvalidZipCode);

            // The length check applies only while the instructions input is shown, and a null
            // value passes it. It measures the untrimmed text, while the saved value is trimmed.
            if (_contactlessDeliveryRules.ShowDeliveryInstructionsInput
                && SpecialInstructions?.Length > DeliveryInstructionsMaxLength)
                return CommandValidationFailure(Language.GetText("AddNewDeliveryAddress_Error_DeliveryInstructionsMaxLengthExceeded"), InvalidDeliveryInstructions);

            return CommandValidationResult.Success();
        }
    }
}
