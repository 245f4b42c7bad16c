/*
 * Binds a guest profile form to a GuestProfileModel. Name, birth date and gender properties pass
 * reads and writes straight through to the model, and the commands forward keyboard, gender, close
 * and save actions to it. Getters tolerate a missing model, but setters dereference it, so a model
 * must be present before the view writes any value.
 */
using SailPlayPlugin.App.Wpf.Base;
using SailPlayPlugin.App.Wpf.Models;
using Awesome.Iiko.SailPlayClients.Enums;

namespace SailPlayPlugin.App.Wpf.ViewModels
{
    // ReSharper disable once InheritdocConsiderUsage
    // ReSharper disable once HollowTypeName
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class GuestProfileViewModel : BaseViewModel
    {
        public new GuestProfileModel Model => base.Model as GuestProfileModel;
        
        public string BirthDate
        {
            get => Model?.BirthDate;
            set => Model.BirthDate = value;
        }
        
        public Gender Gender
        {
            // With no model, Gender reads as Male, so MaleSelectCommand is disabled and
            // FemaleSelectCommand is enabled.
            get => Model?.Gender ?? Gender.Male;
            set => Model.Gender = value;
        }
        
        public string FirstName
        {
            get => Model?.FirstName;
            set => Model.FirstName = value;
        }

        public string LastName
        {
            get => Model?.LastName;
            set => Model.LastName = value;
        }

        public string MiddleName
        {
            get => Model?.MiddleName;
            set => Model.MiddleName = value;
        }

        public GuestProfileViewModel()
        {
            // The base constructor has already run here, so a model it set is kept and a new
            // GuestProfileModel is created only when none exists.
            base.Model = base.Model ?? new GuestProfileModel();
        }
        
        public RelayCommand BirthDateKeyboardCommand => new RelayCommand(_ =>
        {
            Model?.ShowBirthDateKeyboard();
        });

        public RelayCommand FirstNameKeyboardCommand => new RelayCommand(_ =>
        {
            Model?.ShowFirstNameKeyboard();
        });

        public RelayCommand LastNameKeyboardCommand =>  new RelayCommand(_ =>
        {
            Model?.ShowLastNameKeyboard();
        });
        
        public RelayCommand MiddleNameKeyboardCommand => new RelayCommand(_ =>
        {
            Model?.ShowMiddleNameKeyboard();
        });
        
        public RelayCommand MaleSelectCommand => new RelayCommand(_ =>
        {
            Model?.MaleSelect();
        }, _ =>
        {
            // Disables the button for the gender that is already selected. For example, when
            // Gender is Female, this returns true and only FemaleSelectCommand is disabled.
            return Gender != Gender.Male;
        });

        public RelayCommand FemaleSelectCommand => new RelayCommand(_ =>
        {
            Model?.FemaleSelect();
        }, _ =>
        {
            return Gender != Gender.Female;
        });

        public RelayCommand CloseCommand => new RelayCommand(_ =>
        {
            Model?.ClosePopUp();
        });
        
        public RelayCommand SaveCommand => new RelayCommand(_ =>
        {
            Model?.Save();
        });
    }
}
