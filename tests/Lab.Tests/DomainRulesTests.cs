/*
 * Checks domain rules through their public entry points: simulator message parsing, QC range and
 * run-state logic, department activation that needs an approver, and test setup validation. Each
 * fact builds its own objects, so no state is shared between them.
 */
using Lab.Domain;
using Xunit;

namespace Lab.Tests;

public class DomainRulesTests
{
    [Fact]
    public void Simulator_reads_a_good_message_and_refuses_a_malformed_one()
    {
        var adapter = new SimulatorAdapter();
        // Compose then Parse round-trips a message; the expected tuple shows the test code comes
        // back upper-cased and a clean parse leaves Problem null.
        var good = adapter.Parse(SimulatorAdapter.Compose("m1", "261215-0001-1", "para-ob", "+"));
        Assert.Equal(("261215-0001-1", "PARA-OB", "+", (string?)null), (good.SpecimenNo, good.TestCode, good.ValueText, good.Problem));
        // A SPEC line with an unexpected number of fields is reported as Unreadable instead of
        // throwing.
        Assert.Equal(SimulatorAdapter.Unreadable, adapter.Parse("MSG|m1\nSPEC|a|b\nRES|X|+").Problem);
        Assert.Equal(SimulatorAdapter.Unreadable, adapter.Parse("MSG|m1\nRES|X|+").Problem);
    }

    [Fact]
    public void Qc_run_passes_inside_its_range_and_fails_outside()
    {
        Assert.True(QcLimits.Passes(5m, 4m, 6m));
        // 6.1 lies above the high limit of 6, so it fails, while 5 inside 4 to 6 passes.
        Assert.False(QcLimits.Passes(6.1m, 4m, 6m));
        Assert.Equal(QcState.Failed, QcState.Of([true, false]));
        // A run with no outcome (null) still blocks, even beside a passing run.
        Assert.True(QcState.Blocks(QcState.Of([true, null])));
    }

    [Fact]
    public void Department_that_needs_a_specialist_is_activated_only_with_an_approver()
    {
        var d = DepartmentCatalog.Create().Single(x => x.Code == "MICR");
        // A whitespace-only approver counts as missing.
        Assert.Throws<DomainException>(() => d.Activate(" ", DateTimeOffset.UtcNow));
        d.Activate("Dr. Sara", DateTimeOffset.UtcNow);
        Assert.True(d.IsActive);
        Assert.Equal("Dr. Sara", d.ApprovedBy);
    }

    [Fact]
    public void Test_setup_check_refuses_a_bad_range_and_approval_without_a_normal_range()
    {
        var part = new TestComponent { Code = "GLU", Name = "Glucose", ResultType = ResultType.Numeric };
        Assert.Empty(TestSetupCheck.Check([part], approving: false));
        Assert.Contains(TestSetupCheck.Check([part], approving: true), p => p.Code == "setup_normal_range_required");
        part.Rules.Add(new ReferenceRule { Kind = RuleKind.Normal, Low = 110, High = 70 });
        // Low 110 above High 70 makes rule 0 invalid; being the single problem shows the Normal
        // rule already meets the normal-range requirement.
        Assert.Equal(new SetupProblem("setup_rule_range_invalid", "GLU", 0), Assert.Single(TestSetupCheck.Check([part], approving: true)));
    }
}
