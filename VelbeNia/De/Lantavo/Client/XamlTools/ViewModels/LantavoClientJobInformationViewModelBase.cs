using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Threading;

using De.Lantavo.Client.Common.Controllers;
using De.Lantavo.Client.XamlTools.ViewModelHelpers;
using De.Lantavo.Common;
using De.Lantavo.Common.Components;
using De.Lantavo.Common.Model;
using De.Lantavo.Printer;

using Ninject;


namespace De.Lantavo.Client.XamlTools.ViewModels
{
	/// <summary>
	/// Provides basic job items information.
	/// </summary>
	public abstract class LantavoClientJobInformationViewModelBase : LantavoJobAwareViewModelBase
	{

		#region nested fields

		private const int _calculateValuesDelay = 1000; // ms

		private LantavoInstalledPrinter _currentTarget;

		private readonly ILantavoPageSizeProvider _pageSizeProvider;

		private readonly List<LantavoJobPage> _registeredJobPages = new List<LantavoJobPage>();
		private readonly object _calculateValuesDelayTimerLock = new object();

		private LantavoJobItem _lastJobItem;
		private readonly ILantavoSettingController _settingController;

		private readonly LantavoTaskExecutionHelper _executorCalculateValues;

		private readonly DispatcherTimer _calculateValuesDelayTimer;


		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoClientJobInformationViewModelBase"/> class.
		/// </summary>
		/// <param name="jobItemsController">The job items controller.</param>
		/// <param name="pageSizeProvider">The page size provider.</param>
		/// <param name="settingController">The setting controller.</param>
		[Inject]
		protected LantavoClientJobInformationViewModelBase(ILantavoJobItemsController jobItemsController,
		                                               ILantavoPageSizeProvider pageSizeProvider,
		                                               ILantavoSettingController settingController) : base(jobItemsController)
		{
			ColorInfo = new LantavoJobInfoDataContainer{ IsColor = true };
			MonoInfo = new LantavoJobInfoDataContainer { IsColor = false };
			TotalInfo = new LantavoJobInfoDataContainer();
			MediaInfo = new LantavoObservableCollection<LantavoJobInfoDataContainer>();

		    _pageSizeProvider = pageSizeProvider ?? throw new ArgumentNullException(nameof(pageSizeProvider));
			((INotifyCollectionChanged)_pageSizeProvider.PageSizeHelperProvider.ActiveListEntries).CollectionChanged += ActivePageSizes_CollectionChanged;

			_settingController = settingController ?? throw new ArgumentNullException(nameof(settingController));
			_settingController.Setting.HostPrinterSetting.PropertyChanged += HostPrinterSetting_PropertyChanged;

			_calculateValuesDelayTimer = new DispatcherTimer(
				new TimeSpan(0, 0, 0, 0, _calculateValuesDelay), DispatcherPriority.Normal, CalculateValuesDelayTimer_Elapsed, Dispatcher.CurrentDispatcher);


			_executorCalculateValues = new LantavoTaskExecutionHelper($"{nameof(LantavoClientJobInformationViewModelBase)}-CalculateValues")
				.SetWorker(LantavoTaskExtensions.CreateCompletedTaskFunction(CalculateValuesViaExecutionHelper));
		}

		#endregion

		#region properties

		/// <summary>
		/// Gets the media info.
		/// </summary>
		public LantavoObservableCollection<LantavoJobInfoDataContainer> MediaInfo { get; private set; }
		/// <summary>
		/// Gets the color info.
		/// </summary>
		public LantavoJobInfoDataContainer ColorInfo { get; private set; }
		/// <summary>
		/// Gets the mono info.
		/// </summary>
		public LantavoJobInfoDataContainer MonoInfo { get; private set; }
		/// <summary>
		/// Gets the total info.
		/// </summary>
		public LantavoJobInfoDataContainer TotalInfo { get; private set; }

		public const string EstimatedPrintingTimePropertyName = "EstimatedPrintingTime";
		private TimeSpan _estimatedPrintingTime;
		/// <summary>
		/// The estimated printing time or <see cref="TimeSpan.Zero"/> if unknown.
		/// </summary>
		public TimeSpan EstimatedPrintingTime
		{
			get => _estimatedPrintingTime;
			private set
			{
				if (_estimatedPrintingTime != value)
				{
					_estimatedPrintingTime = value;
					OnPropertyChanged(EstimatedPrintingTimePropertyName);
				}
			}
		}
		#endregion

		private void UpdateCalculatedValues()
	            {
                   LantavoTaskExtensions.WaitNot(_executorCalculateValues.RunAsync(nameof(UpdateCalculatedValues)), _executorCalculateValues.Name);
	            }
	
	        private void CalculateValuesViaExecutionHelper()
	            {
                // Sequential execution is ensured by LantavoTaskExecutionHelper.RunAsync()
                LantavoDispatcherHelper.RunNormalPriorityAsync(() =>
                                                           {
                                                               CalculateMediaInfo();
                                                               CalculateEstimatedPrintingTime();
                                                               CalculatePageNumbersByPageSizes();
                                                               CalculatePageNumbers();
                                                           });
	            }
	
	        private void TriggerCalculation()
		{
			lock (_calculateValuesDelayTimerLock)
			{
				_calculateValuesDelayTimer.Stop();
				_calculateValuesDelayTimer.Start();
			}
		}

		private void CalculatePageNumbers()
		{
			if (CurrentJobItem == null)
			{
				MonoInfo.Clear();
				ColorInfo.Clear();
				TotalInfo.Clear();
			}
			else
			{
				IEnumerable<LantavoJobPage> activePages =
					from x in CurrentJobItem.JobPages
				    where x.AllJobPanels().Any(y => y.CalculateUnitaryActive() == LantavoProcessState.Active)
				    where !x.IsPlaceholderItem// ignore this page
				    select x;
				TotalInfo.NumberOfPages = CountPages(activePages) * CurrentJobItem.SetCount;
				ColorInfo.NumberOfPages =
					CountPages(activePages.Where(x => x.JobAreas.CalculateUnitaryEffectiveColorMode() == LantavoColorMode.FourColor)) *
					CurrentJobItem.SetCount;
				ColorInfo.NumberOfPages =
					CountPages(activePages.Where(x => x.JobAreas.CalculateUnitaryEffectiveColorMode() == LantavoColorMode.FourColor)) *
					CurrentJobItem.SetCount;
				MonoInfo.NumberOfPages =
					CountPages(activePages.Where(x =>
					                      {
					                      	var effectiveColorMode = x.JobAreas.CalculateUnitaryEffectiveColorMode();
					                      	return effectiveColorMode == LantavoColorMode.Monochrome
					                      	       || effectiveColorMode ==
					                      	       LantavoColorMode.AutoMonochrome;
					                      })) * CurrentJobItem.SetCount;
			}
		}

		private static int CountPages(IEnumerable<LantavoJobPage> pages)
		{
			var totalCount = 0;
			foreach (var page in pages)
			{
				var copies = page.AllJobPanels().CalculateUnitaryCopyCount();
				if (copies != -1)
				{
					totalCount += copies;
				}
			}
			return totalCount;
		}

		private void CalculatePageNumbersByPageSizes()
		{
			if (CurrentJobItem == null)
			{
				MonoInfo.Clear();
				ColorInfo.Clear();
				TotalInfo.Clear();
			}
			else
			{
				// ignore inactive pages
				IEnumerable<LantavoJobPage> activePages =
					(from x in CurrentJobItem.JobPages
					 where x.AllJobPanels().Any(y => y.CalculateUnitaryActive() == LantavoProcessState.Active)
					 where !x.IsPlaceholderItem// ignore this page
					 select x).ToList();

				CalculateJobInfoContainer(TotalInfo, activePages);
				CalculateJobInfoContainer(ColorInfo, activePages.Where(x => x.JobAreas.CalculateUnitaryEffectiveColorMode() == LantavoColorMode.FourColor));
				CalculateJobInfoContainer(MonoInfo,
				                          activePages.Where(x =>
				                                            {
					                                                                                         var effectiveColorMode = x.JobAreas.CalculateUnitaryEffectiveColorMode();
					                                                                                         return effectiveColorMode == LantavoColorMode.Monochrome || effectiveColorMode ==
					                                                                                                LantavoColorMode.AutoMonochrome;
				                                                                                         }));
			}
		}

		private void CalculateMediaInfo()
		{
			if (CurrentJobItem == null)
			{
				MediaInfo.Clear();
			}
			else
			{
				// ignore inactive pages
				var jobPages = from x in CurrentJobItem.JobPages
					                                                                where x.AllJobObjects().Any(y => y.CalculateUnitaryActive() == LantavoProcessState.Active)
					                                                                where !x.IsPlaceholderItem// ignore this page
					                                                                select x;
				IEnumerable<IGrouping<LantavoMediaInfoSubset, LantavoJobPage>> mediaInfoValues = jobPages
					.GroupBy(LantavoJobItemHelperStatic.CalculateUnitaryMediaInfoSubset);

				MediaInfo.Clear();
				foreach (IGrouping<LantavoMediaInfoSubset, LantavoJobPage> group in mediaInfoValues)
				{
					var data = new LantavoJobInfoDataContainer { Media = @group.Key };


					CalculateJobInfoContainer(data, group.ToList());
					MediaInfo.Add(data);
				}
			}
		}

		private void CalculateJobInfoContainer(LantavoJobInfoDataContainer data, IEnumerable<LantavoJobPage> pages)
		{
			data.Clear();

			data.NumberOfPages = pages.Count();

			if (pages.Any())
			{
				AddDataForPagesWithFixedRoll(data, pages);
				AddDataForPagesWithoutFixedRoll(data, pages);
			}

			data.PagesBySize.ClearAndAdd(CalculatePageList(pages));
		}

		private void AddDataForPagesWithFixedRoll(LantavoJobInfoDataContainer data, IEnumerable<LantavoJobPage> pages)
		{
			IEnumerable<LantavoJobArea> jobAreasWithWideRoll = pages.SelectMany(jp => jp.JobAreas).Where(x => x.RequestedFeederMediaSizeId != -1);
			if (jobAreasWithWideRoll.Any())
			{
				LantavoJobItem jobItem = pages.First().JobItem;
				var target = jobAreasWithWideRoll.CalculateUnitaryTarget(jobItem.Providers.TargetProvider) as LantavoInstalledPrinter;
				LantavoHostPrinterSetting hostPrinterSetting = _settingController.Setting.HostPrinterSetting;

				// print area
				IEnumerable<LantavoJobPanel> jobPanels =
					from jq in jobAreasWithWideRoll.SelectMany(ja => ja.JobPanels)
					where jq.IsPrintable(hostPrinterSetting)
					select jq;
				data.PrintingAreaUnsure = jobAreasWithWideRoll.SelectMany(ja => ja.JobPanels).Any(jq => !jq.IsPrintable(hostPrinterSetting));


				double maximumLength = target.MaximumSize.Y;
				if (hostPrinterSetting.MaximumImageLength > 0)
				{
					switch (hostPrinterSetting.MaximumImageLengthBehavior)
					{
						case LantavoMaximumImageLengthBehavior.Continue:
						case LantavoMaximumImageLengthBehavior.TestFile:
						case LantavoMaximumImageLengthBehavior.CancelJob:
							// do nothing
							break;
						case LantavoMaximumImageLengthBehavior.ClipToMaximumLengthWithoutSetDetection:
						case LantavoMaximumImageLengthBehavior.ClipToMaximumLengthWithSetDetection:
							maximumLength = Math.Min(maximumLength, hostPrinterSetting.MaximumImageLength);
							break;
					}
				}

				data.MaximumLengthExceeded = jobAreasWithWideRoll.SelectMany(ja => ja.JobPanels).Any(jq => jq.ScaledAbsoluteOutputRectangle.Size.LongEdge > maximumLength);

				List<LantavoPrintObject> printObjects =
					(from jq in jobPanels
					 from jo in LantavoJobItemHelperStatic.CreateNewJobObjects(jq.JobObjects.First(), jq.Copies, jobItem.SetCount)
					 select LantavoEngineJobManagerStatic.CreatePrintObject(jo, jq, target, hostPrinterSetting))
						.Where(x=> x != null)
						.ToList();
				foreach (var printTask in LantavoEngineJobManagerStatic.CreatePrintSet(LantavoEngineJobManagerStatic.CreatePrintTasks(printObjects, jobItem, target.MaximumSize.Y, _settingController.Setting.WorkflowSetting), jobItem, target.Id, printObjects.Count, _settingController.Setting.WorkflowSetting).PrintTasks)
				{
					double printingLength = printTask.PrintObjects.Max(x => x.PrintPosition.Top + x.SizeForNesting.Height);

					{
						data.PrintingLength += printingLength;
						data.PrintingArea += printingLength * printTask.PrintObjects.First().RollWidth;
					}
				}
			}
		}

		private void AddDataForPagesWithoutFixedRoll(LantavoJobInfoDataContainer data, IEnumerable<LantavoJobPage> pages)
		{
			IEnumerable<LantavoJobArea> jobAreasWithoutWideRoll = pages.SelectMany(jp => jp.JobAreas).Where(x => x.RequestedFeederMediaSizeId == -1);

			data.PrintingAreaUnsure |= jobAreasWithoutWideRoll.Any();
			data.PrintingLengthUnsure = data.PrintingAreaUnsure && (jobAreasWithoutWideRoll.Any(x => x.PrintSetting.NestingMode != LantavoNestMode.None) || CurrentJobItem.PrintSetting.NestingMode != LantavoNestMode.None);

			IEnumerable<LantavoJobPanel> jobPanelsWithoutWideRoll =
				from ja in jobAreasWithoutWideRoll
				from jq in ja.JobPanels
				where !(jq.JobObjects.FirstOrDefault()?.Status.HasAny(LantavoProcessingStatuses.RejectedByJobTicket)).Valid()
				select jq;
			foreach (LantavoJobPanel jobPanel in jobPanelsWithoutWideRoll)
			{
				var size = jobPanel.ScaledAbsoluteOutputRectangle.Size.DeepClone();
				LantavoRotation rotation = jobPanel.JobArea.EffectiveScalingPlacement.OutputRotation;
				if (rotation == LantavoRotation.Ninety || rotation == LantavoRotation.MinusNinety)
				{
					size.Swap();
				}
				data.PrintingLength += size.Height * jobPanel.Copies * CurrentJobItem.SetCount;
			}
		}

		private void CalculateEstimatedPrintingTime()
		{
			var hostPrinterSetting = _settingController.Setting.HostPrinterSetting;
			IEnumerable<LantavoJobArea> areasIt = CurrentJobItem?.JobPages.SelectMany(jp => jp.JobAreas);
			if (areasIt != null && areasIt.Any())
			{
                var target = areasIt.CalculateUnitaryTarget((ILantavoTargetProvider)null);
                if (target is LantavoInstalledPrinter printer)
                {
                    var printObjects =
                        (from jq in areasIt.SelectMany(ja => ja.JobPanels)
                         where jq.IsPrintable(hostPrinterSetting)
                         from jo in LantavoJobItemHelperStatic.CreateNewJobObjects(jq.JobObjects.First(), jq.Copies, CurrentJobItem.SetCount)
                         select LantavoEngineJobManagerStatic.CreatePrintObject(jo, jq, printer, hostPrinterSetting))
                        .Where(x => x != null)
                        .ToList();

                    LantavoPrintSet set = LantavoEngineJobManagerStatic.CreatePrintSet(LantavoEngineJobManagerStatic.CreatePrintTasks(printObjects, CurrentJobItem, printer.MaximumSize.Y, _settingController.Setting.WorkflowSetting), CurrentJobItem, printer.Id, printObjects.Count, _settingController.Setting.WorkflowSetting);
                    EstimatedPrintingTime = set.PrintingTime(printer);
                }
                else
                {
                    EstimatedPrintingTime = TimeSpan.Zero;
                }
            }
			else
			{
                EstimatedPrintingTime = TimeSpan.Zero;
            }
		}

		private IEnumerable<Tuple<LantavoPageSizeHelper, int>> CalculatePageList(IEnumerable<LantavoJobPage> activePages)
		{
			var sizeList = new List<LantavoPageSizeHelper>();
            int setCount = activePages.FirstOrDefault()?.JobItem?.SetCount ?? 1;

            foreach (LantavoJobPage page in activePages)
			{
				LantavoPageSizeHelper outputPageSize = CalculateOutputPageSize(page.JobAreas.First(), _pageSizeProvider.PageSizeHelperProvider.ActiveListEntries);
				for (var i = 0; i < page.AllJobPanels().CalculateUnitaryCopyCount(); i++)
				{
					sizeList.Add(outputPageSize);
				}

			}
			return sizeList.GroupBy(x => x).Select(group => new Tuple<LantavoPageSizeHelper, int>(@group.Key, @group.Count() * setCount));
		}

		private static bool SizeSimilar(LantavoMillimeterSize expected, LantavoMillimeterSize actual, double maxDeviation)
		{
			if (actual == null)
			{
				throw new ArgumentNullException(nameof(actual));
			}
			if (actual.Area == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(actual));
			}
			if (expected == null)
			{
				throw new ArgumentNullException(nameof(expected));
			}
			if (expected.Area == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(expected));
			}
			return LengthSimilar(expected.LongEdge, actual.LongEdge, maxDeviation) && LengthSimilar(expected.ShortEdge, actual.ShortEdge, maxDeviation);
		}

		private static bool LengthSimilar(double expected, double actual, double maxDeviation)
		{
			if (actual == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(actual));
			}
			if (expected == 0)
			{
				throw new ArgumentOutOfRangeException(nameof(expected));
			}
			return Math.Abs(actual - expected) / expected < maxDeviation;
		}

		private static LantavoPageSizeHelper CalculateOutputPageSize(LantavoJobArea jobArea, IEnumerable<LantavoPageSizeHelper> pageSizes)
		{
			if (pageSizes == null)
			{
				return null;
			}
			LantavoMillimeterSize printSize = jobArea.CalculateUnitaryPrintSize();
			if (printSize.Area == 0)
			{
				return null;
			}
			return pageSizes.Where(x => x.Width != 0 && x.Height != 0 && SizeSimilar(new LantavoMillimeterSize(x.Width, x.Height), printSize, 0.1))
							.OrderBy(x => Math.Pow(printSize.ShortEdge - Math.Min(x.Width, x.Height), 2) + Math.Pow(printSize.LongEdge - Math.Max(x.Width, x.Height), 2))
							.FirstOrDefault();
		}

		private void RegisterNewJobItem()
		{
			// remove old job item handlings
			if (_lastJobItem != null)
			{
				_lastJobItem.PropertyChanged -= JobItem_PropertyChanged;
				_lastJobItem.JobPages.CollectionChanged -= JobPages_CollectionChanged;
				_lastJobItem.PrintSetting.PropertyChanged -= PrintSetting_PropertyChanged;
				foreach (LantavoJobPage jobPage in _registeredJobPages.ToList())
				{
					UnregisterJobPage(jobPage);
				}
			}

			UpdateCalculatedValues();

			_lastJobItem = CurrentJobItem;

			// add job item handlings in order to keep this information up to date
			if (_lastJobItem != null)
			{
				_lastJobItem.PropertyChanged += JobItem_PropertyChanged;
				_lastJobItem.JobPages.CollectionChanged += JobPages_CollectionChanged;
				_lastJobItem.PrintSetting.PropertyChanged += PrintSetting_PropertyChanged;
				RegisterJobPages(_lastJobItem.JobPages);
			}
		}

		private void UnregisterJobPage(LantavoJobPage jobPage)
		{
			if (jobPage == null)
			{
				return;
			}
			UnregisterJobAreas(jobPage.JobAreas);
			jobPage.JobAreas.CollectionChanged -= JobAreas_CollectionChanged;
			_registeredJobPages.Remove(jobPage);
		}

		private void RegisterJobPages(IEnumerable<LantavoJobPage> jobPages)
		{
			if (jobPages == null)
			{
				return;
			}
			foreach (LantavoJobPage jobPage in jobPages)
			{
				RegisterJobPage(jobPage);
			}
		}

		private void RegisterJobPage(LantavoJobPage jobPage)
		{
			if (jobPage == null)
			{
				return;
			}
			RegisterJobAreas(jobPage.JobAreas);
			jobPage.JobAreas.CollectionChanged += JobAreas_CollectionChanged;
			_registeredJobPages.Add(jobPage);
		}

		private void RegisterJobAreas(IEnumerable<LantavoJobArea> jobAreas)
		{
			if (jobAreas == null)
			{
				return;
			}
			foreach (LantavoJobArea jobArea in jobAreas)
			{
				RegisterJobArea(jobArea);
			}
		}

		private void UnregisterJobAreas(IEnumerable<LantavoJobArea> jobAreas)
		{
			if (jobAreas == null)
			{
				return;
			}
			foreach (LantavoJobArea jobArea in jobAreas)
			{
				UnregisterJobArea(jobArea);
			}
		}

		private void RegisterJobArea(LantavoJobArea jobArea)
		{
			if (jobArea == null)
			{
				return;
			}
			jobArea.PrintSetting.PropertyChanged += PrintSetting_PropertyChanged;
			jobArea.PanelSetting.PropertyChanged += PanelSetting_PropertyChanged;
			jobArea.PrintQualitySetting.PropertyChanged += PrintQualitySetting_PropertyChanged;
			jobArea.EffectiveScalingPlacement.PropertyChanged += EffectiveScalingPlacement_PropertyChanged;
			jobArea.PropertyChanged += JobArea_PropertyChanged;
			jobArea.MediaIdentifier.PropertyChanged += MediaIdentifier_PropertyChanged;

			RegisterJobPanels(jobArea.JobPanels);
			jobArea.JobPanels.CollectionChanged += JobPanels_CollectionChanged;

			ChangeRegisteredTarget(jobArea);
		}

		private void UnregisterJobArea(LantavoJobArea jobArea)
		{
			if (jobArea == null)
			{
				return;
			}
			if (jobArea.JobPanels != null)
			{
				jobArea.JobPanels.CollectionChanged -= JobPanels_CollectionChanged;
			}
			if (jobArea.PrintSetting != null)
			{
				jobArea.PrintSetting.PropertyChanged -= PrintSetting_PropertyChanged;
			}
			if (jobArea.PanelSetting != null)
			{
				jobArea.PanelSetting.PropertyChanged -= PanelSetting_PropertyChanged;
			}
			if (jobArea.PrintQualitySetting != null)
			{
				jobArea.PrintQualitySetting.PropertyChanged -= PrintQualitySetting_PropertyChanged;
			}
			if (jobArea.EffectiveScalingPlacement != null)
			{
				jobArea.EffectiveScalingPlacement.PropertyChanged -= EffectiveScalingPlacement_PropertyChanged;
			}
			if (jobArea.MediaIdentifier != null)
			{
				jobArea.MediaIdentifier.PropertyChanged -= MediaIdentifier_PropertyChanged;
			}
			jobArea.PropertyChanged -= JobArea_PropertyChanged;
			UnregisterJobPanels(jobArea.JobPanels);
		}

		private void RegisterJobPanels(IEnumerable<LantavoJobPanel> jobPanels)
		{
			if (jobPanels == null)
			{
				return;
			}
			foreach (LantavoJobPanel jobPanel in jobPanels)
			{
				RegisterJobPanel(jobPanel);
			}
		}

		private void UnregisterJobPanels(IEnumerable<LantavoJobPanel> jobPanels)
		{
			if (jobPanels == null)
			{
				return;
			}
			foreach (LantavoJobPanel jobPanel in jobPanels)
			{
				UnregisterJobPanel(jobPanel);
			}
		}

		private void RegisterJobPanel(LantavoJobPanel jobPanel)
		{
			if (jobPanel == null)
			{
				return;
			}
			jobPanel.PropertyChanged += JobPanel_PropertyChanged;
			jobPanel.Rectangle.ComplexPropertyChanging += Rectangle_ComplexPropertyChanging;
		}

		private void UnregisterJobPanel(LantavoJobPanel jobPanel)
		{
			if (jobPanel == null)
			{
				return;
			}
			jobPanel.PropertyChanged -= JobPanel_PropertyChanged;
			jobPanel.Rectangle.ComplexPropertyChanging -= Rectangle_ComplexPropertyChanging;
		}

		private void RegisterTarget(LantavoInstalledPrinter currentTarget)
		{
			LantavoOpenApiSetting openApiSetting = currentTarget?.PrinterStateInfo?.PrinterSpecific?.PrinterStatePrinterSpecificOpenApi?.Setting;
			if (openApiSetting != null)
			{
                openApiSetting.PropertyChanged += OpenApiSetting_PropertyChanged;
            }
		}

		private void UnregisterTarget(LantavoInstalledPrinter currentTarget)
		{
			LantavoOpenApiSetting openApiSetting = currentTarget?.PrinterStateInfo?.PrinterSpecific?.PrinterStatePrinterSpecificOpenApi?.Setting;
			if (openApiSetting != null)
			{
                openApiSetting.PropertyChanged -= OpenApiSetting_PropertyChanged;
            }
		}

		private void ChangeRegisteredTarget(LantavoJobArea jobArea)
		{
			var newTarget = jobArea.CalculateUnitaryTarget() as LantavoInstalledPrinter;
			ChangeRegisteredTarget(newTarget);
		}

		private void ChangeRegisteredTarget(LantavoInstalledPrinter newTarget)
		{
			if (_currentTarget != newTarget)
			{
				UnregisterTarget(_currentTarget);
				_currentTarget = newTarget;
				RegisterTarget(_currentTarget);
			}
		}

		/// <summary>
		/// Cleanup the object.
		/// </summary>
		public override void Cleanup()
		{
			((INotifyCollectionChanged)_pageSizeProvider.PageSizeHelperProvider.ActiveListEntries).CollectionChanged -= ActivePageSizes_CollectionChanged;
			_calculateValuesDelayTimer?.Stop();
			base.Cleanup();
		}

		/// <summary>
		/// Handles the change of the job item.
		/// </summary>
		protected override void HandleJobItemChanged()
		{
			base.HandleJobItemChanged();

			RegisterNewJobItem();
			TriggerCalculation();
		}

		#region event handlers

		/// <summary>
		/// Handles the Elapsed event of the CalculateValuesDelayTimer control.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The event arguments. </param>
		private void CalculateValuesDelayTimer_Elapsed(object sender, EventArgs e)
		{
			try
			{
				_calculateValuesDelayTimer.Stop();

				// Don't calculate during job preparation. Done as soon as it's finished.
				if (CurrentJobItem != null && CurrentJobItem.PreparationStatus == LantavoPreparationStatuses.Prepared && CurrentJobItem.Children.Any())
				{
                    UpdateCalculatedValues();
                }
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the CollectionChanged event of the JobPages collection.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void JobPages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:

						if (e?.NewItems != null)
						{
							foreach (LantavoJobPage jobPage in e.NewItems.OfType<LantavoJobPage>())
							{
								RegisterJobPage(jobPage);
							}
						}
						break;
					case NotifyCollectionChangedAction.Remove:
						if (e?.OldItems != null)
						{
							foreach (LantavoJobPage jobPage in e.OldItems.OfType<LantavoJobPage>())
							{
								UnregisterJobPage(jobPage);
							}
						}
						break;
					case NotifyCollectionChangedAction.Replace:
					case NotifyCollectionChangedAction.Reset:
						throw new NotSupportedException();
				}
				TriggerCalculation();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the CollectionChanged event of the JobAreas collection.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void JobAreas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						if (e?.NewItems != null)
						{
							foreach (LantavoJobArea jobArea in e.NewItems)
							{
								RegisterJobArea(jobArea);
							}
						}
						break;
					case NotifyCollectionChangedAction.Remove:
						if (e?.OldItems != null)
						{
							foreach (LantavoJobArea jobArea in e.OldItems)
							{
								UnregisterJobArea(jobArea);
							}
						}
						break;
					case NotifyCollectionChangedAction.Replace:
					case NotifyCollectionChangedAction.Move:
					case NotifyCollectionChangedAction.Reset:
						throw new NotSupportedException();
				}
				TriggerCalculation();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the CollectionChanged event of the JobPanels collection.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void JobPanels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				switch (e.Action)
				{
					case NotifyCollectionChangedAction.Add:
						if (e?.NewItems != null)
						{
							foreach (LantavoJobPanel jobPanel in e.NewItems)
							{
								RegisterJobPanel(jobPanel);
							}
						}
						break;
					case NotifyCollectionChangedAction.Remove:
						if (e?.OldItems != null)
						{
							foreach (LantavoJobPanel jobPanel in e.OldItems)
							{
								UnregisterJobPanel(jobPanel);
							}
						}
						break;
					case NotifyCollectionChangedAction.Replace:
					case NotifyCollectionChangedAction.Move:
					case NotifyCollectionChangedAction.Reset:
						throw new NotSupportedException();
				}
				TriggerCalculation();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the EffectiveScalingPlacement control.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="PropertyChangedEventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void EffectiveScalingPlacement_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e.PropertyName == "OutputRotation"
				    || e.PropertyName == "OutputImageSize")
				{
					TriggerCalculation();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the PrintSetting control.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="PropertyChangedEventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void PrintSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				TriggerCalculation();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the JobItem control.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="PropertyChangedEventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void JobItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case "SetCount":
					case "SetCollate":
					case "DoPrintJobSeparator":
					case "DoPrintSetSeparator":
					case "PreparationStatus":
						TriggerCalculation();
						break;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the JobPanel control.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="PropertyChangedEventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void JobPanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e.PropertyName == "Copies")
				{
					TriggerCalculation();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the PanelSetting control.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="PropertyChangedEventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void PanelSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				TriggerCalculation();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the PrintQualitySetting control.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="PropertyChangedEventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void PrintQualitySetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e.PropertyName == "ColorMode")
				{
					TriggerCalculation();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the MediaIdentifier control.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="PropertyChangedEventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void MediaIdentifier_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				TriggerCalculation();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the JobArea control.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="PropertyChangedEventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void JobArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case "RequestedFeederMediaSizeId":
						TriggerCalculation();
						break;
					case "TargetId":
						TriggerCalculation();
						ChangeRegisteredTarget(sender as LantavoJobArea);
						break;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		/// <summary>
		/// Handles the ComplexPropertyChanging event of the Rectangle control.
		/// </summary>
		/// <param name="sender"> The event sender. </param>
		/// <param name="e"> The <see cref="EventArgs"/> instance containing the event data. </param>
		/// <autogeneratedoc />
		private void Rectangle_ComplexPropertyChanging(object sender, EventArgs e)
		{
			try
			{
				TriggerCalculation();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void HostPrinterSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				switch (e.PropertyName)
				{
					case "MasterLeadCopy":
					case "MasterTrailCopy":
						if (CurrentJobItem != null && CurrentJobItem.JobType.HasAny(LantavoJobTypes.CopyOpenApi))
						{
							TriggerCalculation();
						}
						break;
					case "MasterLeadPrint":
					case "MasterTrailPrint":
						if (CurrentJobItem != null && CurrentJobItem.JobType.HasAny(LantavoJobTypes.PrintOpenApi))
						{
							TriggerCalculation();
						}
						break;
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void ActivePageSizes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				TriggerCalculation();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		private void OpenApiSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				if (e.PropertyName == "SmartSpeedPrinting")
				{
					TriggerCalculation();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		#endregion
	}
}
