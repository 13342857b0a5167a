using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Windows.Forms.Navigation;
using Xunit;

namespace Gartelix.Tests
{
    /// <summary>A Frame hosting wizard pages written the way 016, 017 and 020 write theirs.</summary>
    public class NavigationTests
    {
        // Each page counts its visits in the wizard's shared Hashtable (Frame.Tag), as the pages do.
        public class Step : Page
        {
            public Step()
            {
                PageEnter += delegate { Count("enter:" + GetType().Name); };
            }

            protected void Count(string key)
            {
                Hashtable state = (Hashtable)((WizardControl)Frame).Tag;
                state[key] = state.ContainsKey(key) ? (int)state[key] + 1 : 1;
            }
        }

        public class Welcome : Step
        {
            public Welcome() { mTitle = "Welcome"; }
            public override bool GoNextPage() { Go(typeof(Choose)); return true; }
        }

        public class Choose : Step
        {
            public TextBox Choice = new TextBox();
            public Choose() { mTitle = "Choose"; Controls.Add(Choice); }
            public override bool GoNextPage() { Go(typeof(Done)); return true; }
            // Like InvitationList: leaving saves the page's input into the shared state.
            public override void OnPageLeave(PageEventArgs e)
            {
                ((Hashtable)Frame.Tag)["choice"] = Choice.Text;
                base.OnPageLeave(e);
            }
        }

        // Like RestoreComplete: any Go from the last page leads back to the first.
        public class Done : Step
        {
            public Done() { mIsLastPage = true; }
            public override void Go(Page page) { Frame.Go(typeof(Welcome)); }
        }

        static Frame NewWizard(Form form)
        {
            Frame frame = new Frame();
            frame.Tag = new Hashtable();
            frame.Dock = DockStyle.Fill;
            form.Controls.Add(frame);
            frame.HomePage = new Welcome();
            form.Show();
            frame.GoHome();
            return frame;
        }

        [Fact]
        public void FrameHostsPagesForwardBackAndHome()
        {
            using (Form form = new Form())
            {
                Frame frame = NewWizard(form);
                int navigations = 0;
                frame.Navigate += delegate { navigations++; };
                Hashtable state = (Hashtable)frame.Tag;

                frame.CurrentPage.GoNextPage();
                Choose choose = (Choose)frame.CurrentPage;
                choose.Choice.Text = "photos";
                frame.CurrentPage.GoNextPage();
                Assert.True(frame.CurrentPage.IsLastPage);
                Assert.Equal("photos", state["choice"]);
                Assert.True(frame.CurrentPage.Visible);
                Assert.False(choose.Visible);

                frame.GoBack();
                Assert.Same(choose, frame.CurrentPage);
                Assert.Equal("photos", choose.Choice.Text);
                frame.CurrentPage.GoNextPage();

                frame.GoHome();
                Assert.Same(frame.HomePage, frame.CurrentPage);
                Assert.Equal("Welcome", frame.CurrentPage.Title);
                Assert.Equal(5, navigations);
                Assert.Equal(2, (int)state["enter:Choose"]);
                Assert.Equal(2, (int)state["enter:Done"]);
                // The home page is the page of its type: going there again reuses it.
                frame.CurrentPage.GoNextPage();
                frame.CurrentPage.GoNextPage();
                frame.CurrentPage.Go(typeof(Choose));
                Assert.Same(frame.HomePage, frame.CurrentPage);
                Assert.Equal(3, (int)state["enter:Welcome"]);
            }
        }

        [Fact]
        public void GoBackStopsAtTheBottomOfTheStack()
        {
            using (Form form = new Form())
            {
                Frame frame = NewWizard(form);
                Hashtable state = (Hashtable)frame.Tag;

                frame.GoBack();
                Assert.Same(frame.HomePage, frame.CurrentPage);
                Assert.Equal(1, (int)state["enter:Welcome"]);

                frame.CurrentPage.GoNextPage();
                frame.CurrentPage.GoNextPage();
                frame.GoBack(2);
                Assert.Same(frame.HomePage, frame.CurrentPage);

                frame.CurrentPage.GoNextPage();
                frame.GoBack(5);
                Assert.Same(frame.HomePage, frame.CurrentPage);
                frame.GoBack();
                Assert.Same(frame.HomePage, frame.CurrentPage);
                Assert.Equal(3, (int)state["enter:Welcome"]);
            }
        }
    }
}
