using System.ComponentModel;
using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Common.Model;
using Ninject;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the stamp presets: besides name and privacy, the stamp image and the text height,
    /// which must be positive unless the stamp is an image.
    /// </summary>
    public class LantavoStampPresetAdministrationViewModel : LantavoGenericPresetAdministrationViewModel<LantavoStampPreset>
    {
        public const string ImagePropertyName = nameof(Image);
        public const string TextFontHeightPropertyName = nameof(TextFontHeight);

        private string _image;
        private double _textFontHeight;

        [Inject]
        public LantavoStampPresetAdministrationViewModel(
            ILantavoStampPresetController stampPresetController,
            ILantavoUserAccountingController userAccountingController,
            ILantavoFeatureManager featureManager)
            : base(stampPresetController, userAccountingController, featureManager)
        {
        }

        /// <summary>Path of the stamp image (below the stamp image folder); null for a text stamp.</summary>
        public string Image
        {
            get { return _image; }
            set
            {
                if (_image == value)
                    return;
                _image = value;
                OnPropertyChanged(ImagePropertyName);
                // the text height rule depends on the image
                TriggerUiValidation(TextFontHeightPropertyName);
                CalculateSaveEditorItemCommandEnabled();
            }
        }

        /// <summary>Height of the stamp text.</summary>
        [LantavoMinLengthExclusiveWhenImage(0)]
        public double TextFontHeight
        {
            get { return _textFontHeight; }
            set
            {
                if (_textFontHeight == value)
                    return;
                _textFontHeight = value;
                OnPropertyChanged(TextFontHeightPropertyName);
                CalculateSaveEditorItemCommandEnabled();
            }
        }

        protected override bool CheckDataOfViewModel()
        {
            return base.CheckDataOfViewModel() && IsValid(this, TextFontHeightPropertyName);
        }

        protected override void CopyDataToViewModelFromItem(LantavoStampPreset item)
        {
            base.CopyDataToViewModelFromItem(item);
            Image = item?.Setting?.ImagePath;
            TextFontHeight = item?.Setting?.TextFontHeight ?? 0d;
        }

        protected override void CopyDataFromViewModelToItem(LantavoStampPreset item)
        {
            base.CopyDataFromViewModelToItem(item);
            item.Setting.ImagePath = Image;
            item.Setting.TextFontHeight = TextFontHeight;
        }
    }
}
