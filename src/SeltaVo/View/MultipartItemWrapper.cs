/*
 * Pairs any data object with the DataTemplate that MultipartItemTemplateSelector returns for it.
 */
using Microsoft.UI.Xaml;

namespace SeltaVo.View {
public class MultipartItemWrapper {
    public object Data { get; }
    public DataTemplate Template { get; }

    public MultipartItemWrapper(object data, DataTemplate template) {
      Data = data;
      Template = template;
    }
  }
}
