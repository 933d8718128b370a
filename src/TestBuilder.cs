/*
 * Lets the user build, edit and store named rheology test plans, each an ordered list of steps
 * with a state, duration, RPM and temperature. On appearing, the page fills a picker with test
 * names from TestBuilderDatabase, seeding two default plans when there are none. Choosing a test
 * loads its rows into listSteps, which feeds the step list view. The add, delete, move and entry
 * handlers edit that collection and raise the testUnsaved flag. Navigation, switching tests and
 * saving all pass through PromptSave and OnTestSave, which verify and renumber the steps, then
 * write them to the database and to ReadProperty under the test's name.
 */
using Phoneword.Data;
using Phoneword.Models;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;

namespace Phoneword {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestBuilder : ContentPage {
        /// <summary>
        /// Steps of the test being edited, bound to listData. Each load builds a new collection
        /// rather than clearing the old one, so the list view is rebound every time.
        /// </summary>
        ObservableCollection<TestBuilderStep> listSteps;
        /// <summary>
        /// Passed on to RheologyTest when the previous button leaves this page.
        /// </summary>
        int testType;
        int rheologyTestType;
        /// <summary>
        /// Picker index of the last test that loaded with steps. It is static, so it outlives this
        /// page and restores the choice on a new instance. -1 means nothing has been loaded yet.
        /// </summary>
        static int selectedIndex = -1;
        /// <summary>
        /// Test names behind the picker. Its positions match the picker's indices, so
        /// listTests[cbTestBuilder.SelectedIndex] is the name of the selected test.
        /// </summary>
        ObservableCollection<string> listTests;

        //btn Save
        private Label _btnlabel;
        /// <summary>
        /// The label, image and stack layout together make up the save button; each gets its own
        /// tap recognizer and is flashed by OnTestSave.
        /// </summary>
        private Image _btnImage;
        private   StackLayout _btnStackLayout;

        /// <summary>
        /// State names offered to each step through its TestStepStates property; it is filled once
        /// in the constructor.
        /// </summary>
        List<string> stepTypes;

        bool clickDebounce = false;
        /// <summary>
        /// Raised by every edit and cleared by a save, a discard, a delete or a fresh load.
        /// unsavedTestName holds the picker's name at the time of the edit, for use in the save
        /// prompt.
        /// </summary>
        bool testUnsaved = false;
        string unsavedTestName = null;

        /// <summary>
        /// Connects the three parts of the save button to OnTestSave, so a tap on any of them
        /// saves. It also fills the list of step states.
        /// </summary>
        public TestBuilder(int TestType, int RheologyTestType)
        {
            testType = TestType;
            rheologyTestType = RheologyTestType;
            // Must run before the FindByName lookups below, because the named label, image and
            // layout only exist once the XAML has been loaded.
            InitializeComponent();

            //ADD BUTTON SAVE
            _btnlabel = this.FindByName<Label>("ButtonLabel");
            var labelTapGestureRecognizer = new TapGestureRecognizer();
            labelTapGestureRecognizer.Command = new Command(async () =>
            {
                await OnTestSave();
            });
            _btnlabel.GestureRecognizers.Add(labelTapGestureRecognizer);

            _btnImage = this.FindByName<Image>("ButtonImage"); 
            var iconTapGestureRecognizer = new TapGestureRecognizer();
            iconTapGestureRecognizer.Command = new Command(async () =>
            {
                await OnTestSave();
            });
            _btnImage.GestureRecognizers.Add(iconTapGestureRecognizer);

            _btnStackLayout = this.FindByName<StackLayout>("ButtonStackLayout");
            var sLayoutTapGestureRecognizer = new TapGestureRecognizer();
            sLayoutTapGestureRecognizer.Command = new Command(async () =>
            {
                await OnTestSave();
            });
            _btnStackLayout.GestureRecognizers.Add(sLayoutTapGestureRecognizer);

            // Four state names, in this order: Cond, Heat, Rotate and Gel. The default tests below
            // use Cond, Rotate and Gel.
            stepTypes = new List<string>();
            this.stepTypes.Add("Cond");
            this.stepTypes.Add("Heat");
            this.stepTypes.Add("Rotate");
            this.stepTypes.Add("Gel");
        }
        /// <summary>
        /// Rebuilds the test name list from the database each time the page shows, so names added
        /// or deleted elsewhere appear. It then selects a test in the picker; the handler
        /// cbTestBuilder_SelectedIndexChanged reads that index to load the steps.
        /// </summary>
        private void ContentPage_Appearing(object sender, EventArgs e)
        {
            listTests = new ObservableCollection<string>();
            // Only the column header changes with the unit; temperature values are converted per
            // step while loading and saving.
            lblTemp.Text = OptionsInterface.tempUnit.Equals("Celsius") ? "Temp (°C)" : "Temp (°F)";

            TestBuilderDatabase db = TestBuilderDatabase.Instance();
            List<string> testsList = db.GetTestBuilderNames();

            // An empty or null name list means no test exists, so the two defaults are written
            // first and the names are read again.
            if (testsList == null || testsList.Count == 0)
            {
                BuildDefaultTests();
                testsList = db.GetTestBuilderNames();
            }

            foreach (string test in testsList)
            {
                listTests.Add(test);
            }
            cbTestBuilder.ItemsSource = listTests;

            // Restores the last loaded test only while its index still fits the list; after tests
            // were removed it falls back to the first one.
            if (selectedIndex >= 0 && selectedIndex < cbTestBuilder.ItemsSource.Count)
            {
                cbTestBuilder.SelectedIndex = selectedIndex;
            }
            else
            {
                cbTestBuilder.SelectedIndex = 0;
            }
        }

        private void ContentPage_Disappearing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any finished edit in a step's entry counts as a change, even when the value is
        /// unchanged. It records the current test name for the save prompt.
        /// </summary>
        private void Entry_TextComplete(object sender, EventArgs e)
        {
            testUnsaved = true;
            unsavedTestName = cbTestBuilder.SelectedItem.ToString();
        }
        /// <summary>
        /// Asks about unsaved changes first; a save that fails verification keeps the user on this
        /// page.
        /// </summary>
        private async void imgPrevious_Clicked(object sender, EventArgs e)
        {
            if (!await PromptSave()) return;
            await Navigation.PushAsync(new RheologyTest(this.testType), false);
        }

        private async void imgNext_Clicked(object sender, EventArgs e)
        {
            // Blocks a second tap while the save prompt or navigation is pending; cleared once the
            // push is done, so the next button works again when the user comes back.
            if (clickDebounce) return;
            clickDebounce = true;
            if (!await PromptSave())
            {
                clickDebounce = false;
                return;
            }

            // With no test selected, the next button does nothing but release the debounce flag.
            if (cbTestBuilder.SelectedItem != null)
            {
                // Passes the selected test's name on, so the result page runs that plan.
                await Navigation.PushAsync(new RheologyResult(Constants.ModuleID.TestBuilder, cbTestBuilder.SelectedItem.ToString(), false), false);
                clickDebounce = false;
            }
            else
            {
                clickDebounce = false;
            }
        }

        private void imgHelp_Clicked(object sender, EventArgs e)
        {
            // The help text is shown only when HelpFile returns a non-empty string for this key.
            string helpText = HelpFile.GetHelp("TESTBUILDER");
            if (!string.IsNullOrEmpty(helpText))
                DisplayAlert("About", helpText, "Close");
        }
        private void ImageButton_Clicked(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Adds an empty step to the current test. With no step selected it goes at the end;
        /// otherwise it goes directly after the selected step. Its StepNumber is provisional,
        /// because VerifyTestPlan renumbers every step before a save.
        /// </summary>
        private void btnAdd_Clicked(object sender, EventArgs e)
        {
            TestBuilderStep selectedStep = listData.SelectedItem as TestBuilderStep;

            if (selectedStep == null)
            {
                // StepNumber comes from the count before the add, so with three steps the new
                // fourth one gets 3 until the next save renumbers it.
                var newStep = new TestBuilderStep { Name = this.listTests[cbTestBuilder.SelectedIndex], StepNumber = listSteps.Count, TestStepStates = stepTypes };
                listSteps.Add(newStep);
            }
            else
            {
                int currentIndex = listSteps.IndexOf(selectedStep);
                // The selected item may not belong to this collection, for example after listSteps
                // was replaced by a load; then nothing is added.
                if (currentIndex == -1)
                {
                    return;
                }
                // If the second of four steps (index 1) is selected, the new step goes in at index
                // 2 and the old third and fourth steps move down one place.
                var newStep = new TestBuilderStep { Name = this.listTests[cbTestBuilder.SelectedIndex], StepNumber = currentIndex + 1, TestStepStates = stepTypes };
                listSteps.Insert(currentIndex + 1, newStep);
            }
            testUnsaved = true;
            unsavedTestName = cbTestBuilder.SelectedItem.ToString();
        }
        /// <summary>
        /// Deletes the step whose row button was tapped, after confirmation. The step comes from
        /// the button's CommandParameter, not from the list's selection.
        /// </summary>
        private async void btnDelete_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Delete Test Step", "Are you sure you want to delete selected Test Step?", "OK", "Cancel");
            if (!answer)
                return;

            var btn = sender as ImageButton;
            if (btn == null)
                return;

            var testStep = (TestBuilderStep)btn.CommandParameter;

            if (testStep == null)
            {
                return;
            }
            // Returns without a change when the step is not in the current collection.
            if (listSteps.IndexOf(testStep) == -1)
            {
                return;
            }

            listSteps.Remove(testStep);
            // Rebinds the list view to the same collection after the removal.
            listData.ItemsSource = listSteps;
            testUnsaved = true;
            unsavedTestName = cbTestBuilder.SelectedItem.ToString();
        }
        /// <summary>
        /// Moves the tapped step one place up. An index of 0 (already first) or -1 (not in the
        /// list) leaves the order as it is.
        /// </summary>
        private void btnUp_Clicked(object sender, EventArgs e)
        {
            var btn = sender as ImageButton;
            if (btn == null)
                return;

            var testStep = (TestBuilderStep)btn.CommandParameter;

            var indexElement = listSteps.IndexOf(testStep);

            if (indexElement <= 0)
            {
                return;
            }
            // For steps [a, b, c], tapping up on c (index 2) gives [a, c, b]. Step numbers are
            // left alone until VerifyTestPlan renumbers them on save.
            listSteps.Move(indexElement, indexElement - 1);
            testUnsaved = true;
            unsavedTestName = cbTestBuilder.SelectedItem.ToString();
        }
        /// <summary>
        /// Moves the tapped step one place down; the last step stays where it is.
        /// </summary>
        private void btnDown_Clicked(object sender, EventArgs e)
        {
            var btn = sender as ImageButton;
            if (btn == null)
                return;

            var testStep = (TestBuilderStep)btn.CommandParameter;

            var indexElement = listSteps.IndexOf(testStep);

            if (indexElement == listSteps.Count - 1)
            {
                return;
            }
            listSteps.Move(indexElement, indexElement + 1);
            testUnsaved = true;
            unsavedTestName = cbTestBuilder.SelectedItem.ToString();
        }
        private void cbStepType_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Writes two preset plans to the database in one call: Quick Rheology with seven steps and
        /// Standard Rheology with thirteen. Steps from both tests share one list and are told apart
        /// by their Name field.
        /// </summary>
        private void BuildDefaultTests()
        {
            List<TestBuilderStep> steps = new List<TestBuilderStep>();
            string name = "Quick Rheology";
            // Quick Rheology starts with a Cond step at 600 RPM and then rotates at 600, 300, 200,
            // 100, 6 and 3 RPM, each for a duration of 10 with IsAverage set.
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = false,
                Name = name,
                RPM = 600,
                State = "Cond",
                StepDisplay = "Cond",
                StepNumber = 1,
                Temperature = -1,
                Capturing = false
            });

            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 600,
                State = "Rotate",
                StepDisplay = "600 RPM",
                StepNumber = 2,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 300,
                State = "Rotate",
                StepDisplay = "300 RPM",
                StepNumber = 3,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 200,
                State = "Rotate",
                StepDisplay = "200 RPM",
                StepNumber = 4,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 100,
                State = "Rotate",
                StepDisplay = "100 RPM",
                StepNumber = 5,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 6,
                State = "Rotate",
                StepDisplay = "6 RPM",
                StepNumber = 6,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 3,
                State = "Rotate",
                StepDisplay = "3 RPM",
                StepNumber = 7,
                Temperature = -1
            });

            // Standard Rheology repeats the same seven steps and then adds the gel sequence from
            // step 8 on.
            name = "Standard Rheology";
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = false,
                Name = name,
                RPM = 600,
                State = "Cond",
                StepDisplay = "Cond",
                StepNumber = 1,
                Temperature = -1,
                Capturing = false
            });

            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 600,
                State = "Rotate",
                StepDisplay = "600 RPM",
                StepNumber = 2,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 300,
                State = "Rotate",
                StepDisplay = "300 RPM",
                StepNumber = 3,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 200,
                State = "Rotate",
                StepDisplay = "200 RPM",
                StepNumber = 4,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 100,
                State = "Rotate",
                StepDisplay = "100 RPM",
                StepNumber = 5,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 6,
                State = "Rotate",
                StepDisplay = "6 RPM",
                StepNumber = 6,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = true,
                Name = name,
                RPM = 3,
                State = "Rotate",
                StepDisplay = "3 RPM",
                StepNumber = 7,
                Temperature = -1
            });
            // Steps 8 to 13 alternate: a Cond step, then a static Gel step at 0 RPM (duration 10,
            // then 30), then a 6 RPM Rotate step shown as the 10-sec or 10-min gel reading.
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = false,
                Name = name,
                RPM = 600,
                State = "Cond",
                StepDisplay = "Cond",
                StepNumber = 8,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = false,
                Name = name,
                RPM = 0,
                State = "Gel",
                StepDisplay = "Static for 10 sec",
                StepNumber = 9,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = false,
                Name = name,
                RPM = 6,
                State = "Rotate",
                StepDisplay = "10-sec Gel",
                StepNumber = 10,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = false,
                Name = name,
                RPM = 600,
                State = "Cond",
                StepDisplay = "Cond",
                StepNumber = 11,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 30,
                GelStep = string.Empty,
                IsAverage = false,
                Name = name,
                RPM = 0,
                State = "Gel",
                StepDisplay = "Static for 30 sec",
                StepNumber = 12,
                Temperature = -1
            });
            steps.Add(new TestBuilderStep
            {
                Duration = 10,
                GelStep = string.Empty,
                IsAverage = false,
                Name = name,
                RPM = 6,
                State = "Rotate",
                StepDisplay = "10-min Gel",
                StepNumber = 13,
                Temperature = -1
            });
            // Only this database insert is made here; unlike OnTestSave, no ReadProperty entry is
            // written for the defaults.
            TestBuilderDatabase.Instance().InsertNewItem(steps);
        }
        /// <summary>
        /// Asks for a name for a new test, adds it to the picker and selects it. The test lives
        /// only in the picker and in the unsaved flag until it is saved with at least one step.
        /// </summary>
        private async void btnAddTest_Clicked(object sender, EventArgs e)
        {
            string name = await DisplayPromptAsync("Test Builder Name", "Name of Test?", initialValue: "");
            if (!string.IsNullOrEmpty(name))
            {
                listTests.Add(name);
                // Selects the new name, which is always the last one in the list.
                this.cbTestBuilder.SelectedIndex = this.listTests.Count - 1;
            }
            else
            {
                // A cancelled or blank prompt changes nothing.
                return;
            }
            // Marks the new, still empty test as unsaved, so leaving the page or switching tests
            // prompts to save it.
            testUnsaved = true;
            unsavedTestName = cbTestBuilder.SelectedItem.ToString();
        }

        /// <summary>
        /// Deletes the selected test from ReadProperty and the database after confirmation, then
        /// shows its neighbour instead.
        /// </summary>
        private async void btnRemoveTest_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Delete Test", "Are you sure you want to delete the current test?", "OK", "Cancel");
            if(!answer)
            {
                return;
            }
            
            string testName = cbTestBuilder.SelectedItem.ToString();
            // Clears the ReadProperty entry for this test by setting it to null; the database rows
            // are deleted on the next line.
            ReadProperty.SetProperty(testName, null);
            TestBuilderDatabase.Instance().DeleteItemByName(testName);
            // The deleted test's edits go with it, so the moves below ask nothing about them.
            testUnsaved = false;
            unsavedTestName = null;
            // The selection moves back one place before the name is removed. For [A, B, C] with B
            // deleted, index 1 becomes 0 and A is shown. For A deleted at index 0, the index stays
            // 0 and now points at B.
            cbTestBuilder.SelectedIndex = Math.Max(0, this.cbTestBuilder.SelectedIndex - 1);
            listTests.Remove(testName);

            // Called directly so the test that now sits at the selected index is loaded, even when
            // the index number itself did not change.
            cbTestBuilder_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Loads the steps of the selected test into a new listSteps. It first offers to save edits
        /// to the test that was shown before.
        /// </summary>
        private async void cbTestBuilder_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = cbTestBuilder.SelectedIndex;
            // Index -1 means the picker has no selection, for example while its items are being
            // replaced.
            if (index == -1)
            {
                return;
            }
            // A failed save returns before the list is replaced, so the edited steps stay on
            // screen.
            if(! await PromptSave()) return;

            listData.SelectedItem = null;
            // A new collection is bound before reading, so a test with no stored rows shows an
            // empty list.
            listSteps = new ObservableCollection<TestBuilderStep>();
            listData.ItemsSource = listSteps;
            List<TestStep> list = new List<TestStep>();

            //read default testbuilder property db
            foreach (TestBuilderStep testStep in TestBuilderDatabase.Instance().GetItem(this.listTests[index]))
            {
                // The stored temperature passes through TemperatureInterface.getTempUnitPreference
                // for display; OnTestSave uses convertToCelsius on the way back. GelStep is not
                // carried over.
                list.Add(new TestStep()
                {
                    Duration = testStep.Duration,
                    State = testStep.State,
                    GelStep = "",
                    RPM = testStep.RPM,
                    StepNumber = testStep.StepNumber,
                    Temperature = TemperatureInterface.getTempUnitPreference(testStep.Temperature),
                    RampTime = testStep.RampTime,
                    Capturing = testStep.Capturing,
                    TempCheckMode = testStep.TempCheckMode
                });
            }
            // With no stored rows, the method returns before clearing testUnsaved or remembering
            // the index. This keeps a newly added test marked as unsaved.
            if (list.Count == 0)
            {
               return;
            }
            foreach (var item in list)
            {
                // Rebuilds each row for editing with the current test name and rounds the
                // temperature to two decimals, so 37.777 shows as 37.78.
                listSteps.Add(new TestBuilderStep
                {
                    Name = this.listTests[index],
                    StepNumber = item.StepNumber,
                    Duration = item.Duration,
                    RPM = item.RPM,
                    Temperature = Math.Round(item.Temperature, 2),
                    RampTime = item.RampTime,
                    Capturing = item.Capturing,
                    TempCheckMode = item.TempCheckMode,
                    State = item.State,
                    TestStepStates = this.stepTypes
                });
            }

            testUnsaved = false;
            // Stored in the static field, so the next TestBuilder page opens on this same test.
            selectedIndex = cbTestBuilder.SelectedIndex;
        }

        private void btnSave_Clicked(object sender, EventArgs e)
        {
            
        }
        /// <summary>
        /// Returns false and shows an error when there are no steps or no test is selected.
        /// Otherwise it renumbers the steps from 1 in their current order. The alerts are not
        /// awaited, so the method returns while they are still showing.
        /// </summary>
        private bool VerifyTestPlan()
        {
            if (listSteps.Count == 0)
            {
                DisplayAlert("Error", "Cannot save an empty test step.", "OK");
                return false;
            }
            if (cbTestBuilder.SelectedItem == null)
            {
                DisplayAlert("Error", "Cannot save. No test selected.", "OK");
                return false;
            }

            int cnt = 0;
            // Renumbers the steps in list order. After adds and moves left them numbered [3, 1,
            // 3], they become [1, 2, 3], so saved step numbers always follow the visible order.
            foreach (TestBuilderStep testStep in listSteps)
            {
                testStep.StepNumber = cnt + 1;
                cnt++;
            }
            return true;
        }
        /// <summary>
        /// Saves the steps on screen and returns whether the save took place. The button animation
        /// runs first, so a tap that fails verification still gives visible feedback.
        /// </summary>
        private async Task<bool> OnTestSave()
        {
            // do animation
            await _btnImage.ScaleTo(.7, 250, Easing.Linear);
            // The image shrinks to 70% over 250 ms, holds for 100 ms and springs back in 50 ms;
            // the background flashes are started without waiting for them.
            await Task.Delay(100);
            await _btnImage.ScaleTo(1.0, 50, Easing.Linear);
            animateButtonTouched(_btnStackLayout, 1500, "#F8F8F8", "#F8F8F8", 1);
            animateButtonTouched(_btnlabel, 1500, "#F8F8F8", "#F8F8F8", 1);
            animateButtonTouched(_btnImage, 1500, "#F8F8F8", "#E3E3E3", 1);

            if (!VerifyTestPlan())
            {
                return false;
            }

            var list = new List<TestStep>();
            var databaseList = new List<TestBuilderStep>();

            foreach (TestBuilderStep testStep in listSteps)
            {
                // Each temperature is converted once and the same value goes into both copies, so
                // ReadProperty and the database hold the same figure.
                double temp = TemperatureInterface.convertToCelsius(testStep.Temperature);
                list.Add(new TestStep
                {
                    StepNumber = testStep.StepNumber,
                    State = testStep.State,
                    Duration = testStep.Duration,
                    RPM = testStep.RPM,
                    Temperature = temp,
                    Capturing = testStep.Capturing,
                    TempCheckMode = testStep.TempCheckMode,
                    RampTime = testStep.RampTime
                });
                // A second copy of each step is built for the database rows, which also keep the
                // test name and state list.
                databaseList.Add(new TestBuilderStep
                {
                    Name = testStep.Name,
                    StepNumber = testStep.StepNumber,
                    Duration = testStep.Duration,
                    RPM = testStep.RPM,
                    Temperature = temp,
                    RampTime = testStep.RampTime,
                    Capturing = testStep.Capturing,
                    TempCheckMode = testStep.TempCheckMode,
                    State = testStep.State,
                    TestStepStates = testStep.TestStepStates
                });
            }
            // Saves under the steps' own name, as the rows are saved; each step's Name field was
            // set when its test was loaded or the step was added, while the picker may already
            // show the next test when PromptSave runs this.
            ReadProperty.SetProperty(listSteps[0].Name, list);
            // The database rows are saved after the ReadProperty entry; both use the Name on the
            // steps.
            TestBuilderDatabase.Instance().SaveItem(databaseList);
            DisplayAlert("Success", "Test Step successfully saved.", "OK");
            testUnsaved = false;
            unsavedTestName = null;

            // After the success alert, the device vibrates for 500 ms as tactile confirmation.
            Vibration.Vibrate(500);
            return true;
        }
        
        /// <summary>
        /// Gate used before any change of test or page. It returns false only when the user chose
        /// to save and verification failed. When the user cancels, the flags are cleared and it
        /// returns true, so the move goes ahead without saving.
        /// </summary>
        private async Task<bool> PromptSave()
        {
            if (testUnsaved)
            {
                bool answer = await DisplayAlert("Save Changes", $"Save changes to test \"{unsavedTestName}\"?", "OK", "Cancel");
                if (answer)
                {
                    // A failed save keeps testUnsaved set, so the next attempt to leave asks
                    // again.
                    if(!await OnTestSave()) return false;
                }
                testUnsaved = false;
                unsavedTestName = null;
            }
            return true;
        }

        private void animateButtonTouched(View view, uint duration, string hexColorInitial, string hexColorFinal, int repeatCountMax)
        {
            int repeatCount = 0; //keep count of currently starting repeat count of animation
            // Runs one animation from 0 to 1 every 16 ms over the given duration on the view under
            // the name "changedBG". The tween value is ignored; the callback only picks the
            // colour. The finished callback raises repeatCount, which switches the colour to
            // hexColorFinal on later runs, and the repeat check repeatCount < repeatCountMax
            // decides whether another run starts.
            new Animation(dVal => 
            {
                if(repeatCount == 0)
                    view.BackgroundColor = Color.FromHex(hexColorInitial);
                else
                    view.BackgroundColor = Color.FromHex(hexColorFinal);
            }, 0, 1).Commit(view, "changedBG", 16, duration, null, (val, b) => repeatCount++, () => repeatCount < repeatCountMax);
        }

        //go to home page
        private async void imgLogo_Clicked(object sender, EventArgs e)
        {
            // Like the other navigation buttons, it moves only once PromptSave allows it.
            if (!await PromptSave()) return;
            await Navigation.PushAsync(new HomePage(),false);
        }
    }
}
