using UnityEngine;
using UnityEngine.EventSystems;

/// Interface for providing the Pager with page contents.
public interface IPageProvider {
  /// Spacing in unity units between pages
  float GetSpacing();

  /// Gets number of pages on this pager
  int GetNumberOfPages();

  /// Provides a rect transform at a given page index
  RectTransform ProvidePage(int index);

  /// To recycle pages as they go out of view, the Pager will call this method
  /// whenever it no longer needs a page (scrolled out of view)
  void RemovePage(int index, RectTransform page);
}
