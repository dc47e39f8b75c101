/*
 * Renders a row of numbered toggle buttons for paging. It shows at most _showPages numbers in a
 * window around the current page, with left and right "more" markers when pages are cut off.
 * Callers set TotalPages and then call GeneratePager. Clicking a button runs GotoPage, which
 * updates _currentPage and rebuilds the row, then raises OnPagerClick so the owner can read
 * CurrentPage and load that page.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SLPhotos.Controls.UI;

namespace SLPhotos.UC
{
	public partial class Pager : System.Windows.Controls.UserControl
	{
        public delegate void PagerClick(object sender, System.EventArgs e);
        public event PagerClick OnPagerClick;

        /// <summary>
        /// Pages are numbered from 1. Only GotoPage changes this value.
        /// </summary>
        private int _currentPage = 1;
        /// <summary>
        /// The window width is odd, so the current page can sit in the middle with three pages on
        /// each side.
        /// </summary>
        private int _showPages = 7;

        public Pager()
		{
			this.InitializeComponent();
		}
        public int CurrentPage { get { return this._currentPage; } }

        public void GeneratePager()
        {
            if (this.TotalPages > 1)
            {
                int beginPage = 1;
                int endPage = this.TotalPages;
                if (this.TotalPages > this._showPages)
                {
                    // With 7 shown, the offset is 3. For 20 pages: current 2 gives 1..7; current
                    // 10 gives 7..13; current 18 gives 14..20, because 20-18=2 is at most 3.
                    int offsetPages = this._showPages / 2;
                    if (this._currentPage <= offsetPages)
                    {
                        beginPage = 1;
                        endPage = this._showPages;
                    }
                    else if (this.TotalPages - this._currentPage <= offsetPages)
                    {
                        beginPage = this.TotalPages - this._showPages + 1;
                        endPage = this.TotalPages;
                    }
                    else
                    {
                        beginPage = this._currentPage - offsetPages;
                        endPage = this._currentPage + offsetPages;
                    }
                    // With TotalPages above _showPages, the branches above already stay within
                    // 1..TotalPages; these clamps only hold that range.
                    beginPage = beginPage < 1 ? 1 : beginPage;
                    endPage = endPage > this.TotalPages ? this.TotalPages : endPage;
                }
                // With few pages every page is shown, so both "more" markers are hidden.
                this.leftMore.Visibility = beginPage > 1 ? Visibility.Visible : Visibility.Collapsed;
                this.rightMore.Visibility = endPage < this.TotalPages ? Visibility.Visible : Visibility.Collapsed;
                // Buttons are rebuilt from scratch each time, so the glow follows _currentPage.
                this.genPager.Children.Clear();
                for (int i = beginPage; i <= endPage; i++)
                {
                    this.genPager.Children.Add(this.NewPagerButton(i));
                }
            }
            // With zero or one page, no buttons are generated and the whole pager is hidden.
            // Earlier buttons stay in genPager but are not visible.
            this.cntPager.Visibility = this.TotalPages > 1 ? Visibility.Visible : Visibility.Collapsed;
        }
        public void GotoPage(int goPage)
        {
            // Going to the same page does not rebuild the row, but Pager_Click still raises
            // OnPagerClick.
            if (this.CurrentPage != goPage)
            {
                this._currentPage = goPage;
                this.GeneratePager();
            }
        }
        /// <summary>
        /// Must be set before GeneratePager. Changing it does not redraw the pager by itself.
        /// </summary>
        public int TotalPages { get; set; }
        public bool CanGoPrevious
        {
            get { return this.TotalPages > 1 && this._currentPage > 1; }
        }
        public bool CanGoNext
        {
            get { return this.TotalPages > 1 && this._currentPage < this.TotalPages; }
        }
        public bool IsLastPage
        {
            get
            {
                return _currentPage == this.TotalPages;
            }
        }
        public bool IsFirstPage
        {
            get
            {
                return _currentPage == 1;
            }
        }

        /// <summary>
        /// The label is the page number, which Pager_Click parses back. The current page is marked
        /// by a yellow glow rather than by the toggle's checked state.
        /// </summary>
        private ToggleButton NewPagerButton(int page)
        {
            ToggleButton b = new ToggleButton();
            b.Margin = new Thickness(0);
            b.Content = page + ""; ;
            b.Click += new RoutedEventHandler(Pager_Click);
            b.Style = UIUtil.GetStyle("ToobarToggleButtonStyle");
            b.Effect = _currentPage == page ? UIUtil.NewGlowEffect(Colors.Yellow, 10) : null;
            return b;
        }
        private void Pager_Click(object sender, RoutedEventArgs e)
        {
            ToggleButton tbtn = (ToggleButton)sender;
            // Reads the page from the button text, so Content must stay the plain number set in
            // NewPagerButton.
            int goPage = int.Parse(tbtn.Content + "");
            this.GotoPage(goPage);
            // Raised after the page change, so handlers see the new CurrentPage. The
            // RoutedEventArgs are passed on as the EventArgs.
            if (OnPagerClick != null)
            {
                OnPagerClick(this, e);
            }
        }
	}
}
