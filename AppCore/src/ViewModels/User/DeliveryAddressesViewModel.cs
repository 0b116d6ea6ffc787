/*
 * Shows the user's delivery addresses and lets them pick one to hand back to the caller, add a new
 * one through a sub view model, or delete one after a confirmation dialog. Init fills the list and
 * copies the brand's maximum delivery-instructions length into the contactless delivery rules on a
 * background task, then sets up the sub view model from its parameters. The contactless banner
 * properties read from that rules object, whose banner texts are set in the constructor. Delete
 * remembers the row's index so that the finished message it publishes can point the view at a row
 * that still exists.
 */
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
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AppCore.ViewModels.User
{
  public class DeliveryAddressesViewModel : ViewModelBase, IReturn<DeliveryAddress>
  {
    #region Services

    private readonly IUserService _userService;
    private readonly ISearchService _searchService;

    #endregion

    #region Fields

    private IContactlessDeliveryRules _contactlessDeliveryRules;
    private ObservableCollection<DeliveryAddress> _deliveryAddresses;

    private ICommand _toggleEditModeCommand;
    private ICommand _addNewDeliveryAddressCommand;

    private bool _isDeletingDeliveryAddress;
    private bool _isEditing = false;

    private ICommand _registerDeliveryBannerDisplayedCommand;

    #endregion

    #region Constructor

    public DeliveryAddressesViewModel(IMvxMessenger messenger, IBasketService basketService, IAppConfiguration configuration, IUserService userService, ILogger logger, IAnalyticsDispatcher analyticsEngine, ISearchService searchService, IContactlessDeliveryRules contactlessDeliveryRules) : base(messenger, basketService, configuration, userService, logger, analyticsEngine)
    {
      _userService = UserService;
      _searchService = searchService;
      _contactlessDeliveryRules = contactlessDeliveryRules;

      // The rules object is given both localized banner texts up front;
      // ContactlessDeliveryBannerMessage below reads whichever text the rules expose.
      _contactlessDeliveryRules.CheckboxBannerMessage = Language.GetText("User_DeliveryAddresses_ContactlessDeliveryBanner_CheckboxMessage");
      _contactlessDeliveryRules.ManualBannerMessage = Language.GetText("User_DeliveryAddresses_ContactlessDeliveryBanner_ManualMessage");
    }

    #endregion

    #region Init

    public async Task Init(NavigationParameters parameters)
    {
      await SafeOperation(Task.Run(async () =>
      {
        // The address list is loaded first and, unlike the brand lookup below, is not wrapped in a
        // local try/catch.
        DeliveryAddresses = new ObservableCollection<DeliveryAddress>(await _userService.ListDeliveryAddresses());
        try
        {
          var brand = await _searchService.GetBrand();
          _contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = brand.DeliveryInstructionsMaxLength;
        }
        catch (Exception exception)
        {
          // A failed brand lookup does not abort Init: the max length becomes 0 and the loaded
          // addresses are kept.
          _contactlessDeliveryRules.DeliveryInstructionsMaxApiLength = 0;
        }

        InitSubViewModel(parameters);
      }), null, false, InitResultError, InitResultSuccess);
    }

    #endregion

    #region Properties

    public bool ShowContactlessDeliveryBanner => _contactlessDeliveryRules.ShowBanner;
    public string ContactlessDeliveryBannerMessage => _contactlessDeliveryRules.BannerMessage;

    /// <summary>
    /// False before Init has assigned the collection, because a null collection counts as empty.
    /// </summary>
    public bool HasDeliveryAddresses => !_deliveryAddresses.IsNullOrEmpty();
    public string EditModeText => IsEditing ? Language.GetText("EditMode_IsEditing") : Language.GetText("EditMode_NotEditing");
    public string EditModeAdaText => IsEditing ? Language.GetText("Ada_EditMode_StateChange_DefaultOn") : Language.GetText("Ada_EditMode_StateChange_DefaultOff");
    public bool IsEditing
    {
      get => _isEditing;
      set => SetProperty(ref _isEditing, value);
    }
    public ObservableCollection<DeliveryAddress> DeliveryAddresses
    {
      get => _deliveryAddresses;
      set => SetProperty(ref _deliveryAddresses, value);
    }
    public ICommand ToggleEditModeCommand
    {
      get => _toggleEditModeCommand ?? (_toggleEditModeCommand = new MvxCommand(() =>
      {
        // Records which command is running before its finished message is published.
        CurrentCommand = ToggleEditModeCommand;
        IsEditing = !IsEditing;
        // EditModeText and EditModeAdaText are derived from IsEditing, so they need their own
        // change notifications.
        RaisePropertyChanged(() => EditModeText);
        RaisePropertyChanged(() => EditModeAdaText);
        PublishCommandFinishedMessage(NoError);
      }));
    }
    /// <summary>
    /// Unlike the other commands, a new command instance is built on every read.
    /// </summary>
    public ICommand SelectDeliveryAddressCommand
    {
      get => new MvxCommand<DeliveryAddress>(OnDeliveryAddressSelected);
    }

    private void OnDeliveryAddressSelected(DeliveryAddress deliveryAddress)
    {
      // Passes the chosen address back to whoever opened this view model, through
      // IReturn<DeliveryAddress>.
      ReturnResult(deliveryAddress);
    }

    public ICommand AddNewDeliveryAddressCommand
    {
      get => _addNewDeliveryAddressCommand ?? (_addNewDeliveryAddressCommand = new MvxCommand(() =>
      {
        ShowSubViewModel<AddNewDeliveryAddressViewModel, DeliveryAddress>(new AddNewDeliveryAddressViewModel.NavigationParameters(), deliveryAddress =>
        {
          // A null result means the add screen came back without an address, so only the finished
          // message is published and nothing is returned to the caller.
          if (deliveryAddress == null)
          {
            CurrentCommand = AddNewDeliveryAddressCommand;
            PublishCommandFinishedMessage(0);
          }
          else
          {
            OnDeliveryAddressSelected(deliveryAddress);
          }
        });
      }));
    }

    public bool IsDeletingDeliveryAddress
    {
      get => _isDeletingDeliveryAddress;
      set => SetProperty(ref _isDeletingDeliveryAddress, value);
    }
    public ICommand RegisterDeliveryBannerDisplayedCommand
    {
      get => _registerDeliveryBannerDisplayedCommand ?? (_registerDeliveryBannerDisplayedCommand = new MvxCommand(() =>
      {
        StateManager.RegisterContactlessDeliveryBannerViewed();
        // Raised so the view reads ShowBanner again now that the state manager has recorded the
        // banner as viewed.
        RaisePropertyChanged(() => ShowContactlessDeliveryBanner);
      }));
    }

    #endregion

    #region Commands

    private ICommand _deleteDeliveryAddressCommand;
    public ICommand DeleteDeliveryAddressCommand
    {
      get => _deleteDeliveryAddressCommand ?? (_deleteDeliveryAddressCommand = new MvxCommand<DeliveryAddress>(async deliveryAddress =>
      {
        CurrentCommand = DeleteDeliveryAddressCommand;
        // The index is taken before anything is removed, so it still refers to the row the user
        // acted on.
        int index = DeliveryAddresses.SafeIndexOf(deliveryAddress); // remove from list is scheduled for the end of procedure.

        DialogParameters choiceParams = new DialogParameters
        {
          Message = Language.GetText("User_DeliveryAddresses_RemoveAddress"),
          NeutralButton = Language.GetText("Button_Cancel"),
          NegativeButton = Language.GetText("Button_Remove")
        };
        // Neutral is the Cancel button; cancelling publishes the unchanged index and skips the
        // delete.
        if (await InputService.GetChoiceAsync(choiceParams) == ButtonType.Neutral)
        {
          PublishCommandFinishedMessage(index);
          return;
        }

        // The IsDeletingDeliveryAddress expression ties this operation to the loading indicator
        // registered in GetLoadingIndicatorBindings; on error the index is published unchanged and
        // the list is left as it was.
        await SafeOperation(Task.Run(async () =>
        {
          await UserService.DeleteDeliveryAddress(deliveryAddress.Id);
        }), () => IsDeletingDeliveryAddress, false, exception =>
        {
          PublishCommandFinishedMessage(index);
          return false;
        }, () =>
        {
          // The local list is changed only after the service delete has succeeded.
          DeliveryAddresses.Remove(deliveryAddress);
          RaisePropertyChanged(() => HasDeliveryAddresses);
          // Edit mode is left once the last address has been removed.
          if (!HasDeliveryAddresses) IsEditing = false;

          // Keeps the index inside the shortened list: with 3 addresses, deleting index 2 leaves a
          // count of 2, so the index becomes 1, the new last row; deleting index 0 keeps 0;
          // deleting the only address gives -1.
          if (index >= DeliveryAddresses.Count())
          {
            index--;
          }
          PublishCommandFinishedMessage(index);

          return OperationResult.NoMessage();
        });
      }));
    }

    #endregion

    #region LoadingBindings
    public override LoadingIndicatorBindings GetLoadingIndicatorBindings()
    {
      var bindings = new LoadingIndicatorBindings();

      // Links the deleting flag to a loading indicator with this label.
      bindings.Add(vm => ((DeliveryAddressesViewModel)vm).IsDeletingDeliveryAddress, "Deleting delivery address");

      return bindings;
    }

    #endregion

    #region SubViewModels

    /// <summary>
    /// Carries no values of its own; Init receives it and passes it to InitSubViewModel.
    /// </summary>
    public class NavigationParameters : SubViewModelParametersBase
    {
    }

    #endregion
  }
}
