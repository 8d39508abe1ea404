/*
 * Queues (experiment, variant) id pairs; Complete sends one "om_experiment" call per pair, in the
 * order they were added, then ends the event.
 */
using System.Collections.Generic;

public class ExperimentEvent : AnalyticsEvent {

	private List<int> experiments = new List<int>();
	private List<int> variants = new List<int>();

	protected override string CallType { get { return "om_experiment"; } }

	/// <summary>
	/// Both lists grow together, so index i pairs an experiment with its variant.
	/// </summary>
	public void Variant(int experiment, int variant) {
		experiments.Add(experiment);
		variants.Add(variant);
	}

	public void Complete() {
		for (int i = 0; i < experiments.Count; i++) {
			Call["experiment_id"] = experiments[i].ToString();
			Call["variant_id"] = variants[i].ToString();
			Send(false, true);
		}
		Analytics.EndEvent(this);
	}
}
