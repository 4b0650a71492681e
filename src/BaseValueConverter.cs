/*
 * Base for XAML value converters that also act as markup extensions. A derived class supplies
 * Convert and ConvertBack, and ProvideValue hands XAML a shared instance of T instead of a new
 * converter per use.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;
using Microsoft.VisualBasic;

namespace pu_PrijsUpdater
{

    public abstract class BaseValueConverter<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        #region Fields
        #endregion

        #region Constructor
        protected BaseValueConverter()
        {
        }
        #endregion

        #region IValueConverter Members
        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
        #endregion

        #region MarkupExtension Members
        /// <summary>
        /// A static field is separate for each closed generic type, so every T caches its own
        /// instance. The instance is created on the first ProvideValue call and reused after that.
        /// </summary>
        private static T Converter = null;
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Converter != null ? Converter : Converter = new T();
        }
        #endregion
    }


}
