/*
 * Dictionary from expressions that read a boolean from a view model to strings; it starts empty.
 */
using AppCore.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace AppCore {
    public class LoadingIndicatorBindings : Dictionary<Expression<Func<ViewModelBase, bool>>, string> {
        public LoadingIndicatorBindings() {
        }
    }
}
