/*
 * Loads the user record stored in browser local storage under "loginUser" and binds it to the
 * settings form's nickname field and avatar image, falling back to a default image path when no
 * avatar is stored.
 */
using System;
using System.Threading.Tasks;
using AntDesign;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using NET6.Domain.ViewModels;

namespace NET6.UI.Pages.Account.Settings
{
    public partial class BaseView : ComponentBase
    {
        /// <summary>
        /// Starts as an empty LoginView so the form and image have a model while the async load
        /// runs.
        /// </summary>
        private LoginView _currentUser = new LoginView();

        [Inject]
        public ILocalStorageService _LocalStorageService { get; set; }


        void HandleFinish()
        {

        }

        protected override async Task OnInitializedAsync()
        {
          await base.OnInitializedAsync();
            var user = await   _LocalStorageService.GetItemAsync<LoginView>("loginUser");
           
            _currentUser=user ?? _currentUser;
            _currentUser.Avatar = _currentUser.Avatar ?? "/Images/avatar.png";
        }
    }
}
