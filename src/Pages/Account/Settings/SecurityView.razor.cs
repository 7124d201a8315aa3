/*
 * Handles the change-password form. On submit it reads the signed-in user from browser local
 * storage and sends that user's Id with the form model to the user service. It then shows a
 * success or error message based on the result code.
 */
using AntDesign;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;
using NET6.Domain.Dtos;
using NET6.Domain.ViewModels;
using NET6.UI.Models;
using NET6.UI.Services.SystemUser;

namespace NET6.UI.Pages.Account.Settings
{
    public partial class SecurityView
    {
        [Inject] public ISystemUserService _UserService { get; set; }
        [Inject] public ILocalStorageService _LocalStorageService { get; set; }
        [Inject] private MessageService _Message { get; set; }
        private readonly UserLiteItem[] _data = new[]
        {
            new UserLiteItem()
            {
                Title = "Account Password",
                Description = "Current password strength: : Strong"
            },
        };
        private ChangePasswordDto _model = new();
        private async Task HandleFinish()
        {
            var loginUser = await _LocalStorageService.GetItemAsync<LoginView>("loginUser");
            var result = await _UserService.ChangePassword(loginUser.Id, _model);
            // Only a Code of exactly 200 counts as success; every other code takes the error
            // branch.
            if (result.Code == 200)
            {
                await _Message.Success("password is changed.");
                // A fresh model replaces the bound one, so the form starts empty after success; on
                // failure the typed values stay.
                _model = new ChangePasswordDto();
            }
            else
            {
                await _Message.Error("password is not change,username or password is not correct.");
            }
        }
    }
}
