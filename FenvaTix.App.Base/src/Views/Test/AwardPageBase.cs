/*
 * Base for a modal page that turns an award type into display values. The type picks a
 * string-table key for the title and the formatted message, and an image name. For basic-tasks
 * awards, the license class given to the constructor fills the title's placeholder and part of the
 * image name. Close pops the modal page.
 */
using System;
using FenvaTix.App.Base.Extensions;
using FenvaTix.App.Base.Helpers;
using FenvaTix.Base.Student.Managers;
using FenvaTix.Base.Student.Models.ServiceAccess;
using FenvaTix.Base.Student.Util;
using Microsoft.Maui.Controls;

namespace FenvaTix.App.Base.Views.Test
{
	public class AwardPageBase : ContentPage
	{
		private AwardType _Type;
		private BasicTasksLicenseClass _BasicTasksLicenseClass;
		bool _Clicked;
		
		public AwardPageBase(AwardType type, BasicTasksLicenseClass basicTasksLicenseClass = null)
		{
			_Type = type;
			_BasicTasksLicenseClass = basicTasksLicenseClass;			
		}
	
		/// <summary>
		/// Maps each award type to the suffix used in string-table keys, e.g. TestsPassedTwice
		/// gives "DC3_Award_Title_Tests2"; any other type throws.
		/// </summary>
		private string Key {
			get
			{
				switch (_Type) {
					case AwardType.FirstTestPassed:
						return "FirstTest";
					case AwardType.TestsPassed:
						return "Tests";
					case AwardType.TestsPassedTwice:
						return "Tests2";
					case AwardType.BasicTasksPassed:
						return "BasicTasks";
					default:
						throw new ArgumentException($"Unknown AwardType {_Type}");
				}	
			}
		}
		
		public string AwardTitle
		{
			get
			{
				var res = StringTableManager.Instance.GetText($"DC3_Award_Title_{Key}");
				// Only this type's title is formatted with the license class from the constructor.
				if (_Type == AwardType.BasicTasksPassed) {
					res = string.Format(res, _BasicTasksLicenseClass.LicenseClass);
				}
				return res;
			}
		}

		public FormattedString AwardMessage
		{
			get
			{
				return TextUtil.GetFormattedStringFromText(StringTableManager.Instance.GetText($"DC3_Award_Message_{Key}"));
			}
		}

		public string Image
		{
			get
			{
				switch (_Type) {
					case AwardType.FirstTestPassed:
						return "firsttest";
					case AwardType.TestsPassed:
						return "tests";
					case AwardType.TestsPassedTwice:
						return "tests2";
					case AwardType.BasicTasksPassed:
						return $"class_{_BasicTasksLicenseClass.GetShortName()}";
					default:
						throw new ArgumentException($"Unknown AwardType {_Type}");
				}	
			}
		}

		/// <summary>
		/// Each read builds a new Command. _Clicked keeps a second tap from starting another pop
		/// while one is awaited, and is cleared afterwards.
		/// </summary>
		public Command Close => new Command(async () =>
		{
			if (!_Clicked)
			{
				_Clicked = true;
				await Navigation.PopModalAsyncSecure(true);
                _Clicked = false;
			}
		});
	}
}
