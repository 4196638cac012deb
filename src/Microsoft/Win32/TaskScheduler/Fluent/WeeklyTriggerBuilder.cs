/*
 * Fluent step that adds one weekly trigger, starting on Sunday, to the task definition; On then
 * replaces the trigger's days and returns the builder.
 */
namespace Microsoft.Win32.TaskScheduler.Fluent;

public class WeeklyTriggerBuilder : TriggerBuilder
{
    internal WeeklyTriggerBuilder(BuilderInfo taskBuilder, short interval)
        : base(taskBuilder)
    {
        // The trigger is stored in the inherited field, so On can cast it back to WeeklyTrigger.
        TaskDef.Triggers.Add(trigger = new WeeklyTrigger(DaysOfTheWeek.Sunday) { WeeksInterval = interval });
    }

    public TriggerBuilder On(DaysOfTheWeek dow)
    {
        ((WeeklyTrigger) trigger).DaysOfWeek = dow;

        return this;
    }
}
