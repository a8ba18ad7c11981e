/*
 * Extends ModificationsStateModel with install metrics. Assigning Metrics stores the value and
 * raises MetricsChanged with it on every assignment, even an unchanged one.
 */
using System;
using Most.Background.Modifications;

namespace Most.UI.ViewModel;

public class ModificationsStatusModel : ModificationsStateModel
{
    public event EventHandler<Most.Modification.Install.Model> MetricsChanged;
    private Most.Modification.Install.Model metrics = new();

    public Most.Modification.Install.Model Metrics
    {
        get => metrics;
        set
        {
            metrics = value;
            MetricsChanged?.Invoke(this, value);
        }
    }
}
