/*
 * Drives the laboratory identity, letterhead images, the live and simple-mode switches,
 * departments, the archive, patients and referring doctors through the hosted API, starting from
 * the first administrator. Each test signs in with api.AdminAsync and sends requests. It then
 * checks either the DTO returned through the Http.Ok helper or the error code that Code reads from
 * the JSON body. PutLab reads the laboratory before writing so that every update carries the
 * current Version. The ApiFixture, and so its data, is shared by every test in the class. For that
 * reason each test makes its own records with distinct names and phone numbers.
 */
using System.Net;
using System.Net.Http.Json;
using Lab.Application;
using Lab.Application.Archive;
using Lab.Application.Laboratory;
using Lab.Application.Patients;
using Lab.Application.Orders;
using Lab.Application.TestSetup;
using Lab.Domain;
using Xunit;

using static Lab.Server.Tests.Http;

namespace Lab.Server.Tests;

/// <summary>Laboratory, department, archive, patient and doctor jobs run over HTTP from the first administrator on.</summary>
public class AdminPatientJobsTests(ApiFixture api) : IClassFixture<ApiFixture>
{
    /// <summary>
    /// These bytes are sent as the logo and must come back unchanged, and the server labels them
    /// image/png. The stamp test below sends a text body instead.
    /// </summary>
    private static readonly byte[] Png = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52];

    /// <summary>
    /// Reads the response body as a JSON object and returns its code member as text. A body that is
    /// not JSON, or one with no code key, makes this throw, so it is only useful on refused
    /// responses.
    /// </summary>
    private static async Task<string> Code(HttpResponseMessage r) =>
        (await r.Content.ReadFromJsonAsync<Dictionary<string, object>>())!["code"].ToString()!;

    /// <summary>
    /// Saves the laboratory identity with the given name, phone and language, leaving three text
    /// fields blank and the email fixed. The defaults make a request that passes validation, so a
    /// caller changes only the field it means to test.
    /// </summary>
    private static async Task<HttpResponseMessage> PutLab(HttpClient admin, string name, string phone = "0750 123 4567", string language = "ku")
    {
        // The update must carry the Version just read. Reading it here keeps PutLab usable however
        // many saves earlier tests in the class have made.
        var current = (await admin.GetFromJsonAsync<LaboratoryDto>("/api/laboratory"))!;
        return await admin.PutAsJsonAsync("/api/laboratory",
            new UpdateLaboratoryRequest(name, "", "", "", phone, "lab@example.com", language, current.Version));
    }

    /// <summary>
    /// Builds a new male patient aged 30 in unit y, with version 0 for a create. Setting confirmed
    /// to true asks the server to save even when it suspects a duplicate, as the registration test
    /// shows.
    /// </summary>
    private static SavePatientRequest Patient(string name, uint version = 0, bool confirmed = false, string phone = "07501234567") =>
        new(name, null, 30, "y", "male", phone, null, null, confirmed, version);

    [Fact]
    public async Task Laboratory_identity_is_saved_and_validated()
    {
        using var admin = await api.AdminAsync();
        // A phone made of letters and an upper-case language code are each refused with their own
        // code.
        Assert.Equal("phone_invalid", await Code(await PutLab(admin, "Test Lab", phone: "abc")));
        Assert.Equal("language_invalid", await Code(await PutLab(admin, "Test Lab", language: "EN")));
        // Spaces around the name are trimmed on save, and a successful save marks the laboratory
        // Configured.
        var saved = await Ok<LaboratoryDto>(PutLab(admin, "  Identity Lab "));
        Assert.True(saved.Configured);
        Assert.Equal("Identity Lab", saved.Name);
        // The read must agree with what the save returned, Version included.
        var read = (await admin.GetFromJsonAsync<LaboratoryDto>("/api/laboratory"))!;
        Assert.Equal(("Identity Lab", "0750 123 4567", saved.Version), (read.Name, read.Phone, read.Version));
    }

    [Fact]
    public async Task Letterhead_image_round_trips_and_a_gif_is_refused()
    {
        using var admin = await api.AdminAsync();
        // The image is sent as a raw byte body, and the server answers 204 with no content.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.PutAsync("/api/laboratory/images/logo", new ByteArrayContent(Png))).StatusCode);
        var back = await admin.GetAsync("/api/laboratory/images/logo");
        Assert.Equal("image/png", back.Content.Headers.ContentType!.MediaType);
        Assert.Equal(Png, await back.Content.ReadAsByteArrayAsync());
        Assert.Contains("logo", (await admin.GetFromJsonAsync<LaboratoryDto>("/api/laboratory"))!.Images);
        // A body that is not an accepted image format is refused with 415 and image_format.
        var gif = await admin.PutAsync("/api/laboratory/images/stamp", new ByteArrayContent("GIF89a-----"u8.ToArray()));
        Assert.Equal((HttpStatusCode.UnsupportedMediaType, "image_format"), (gif.StatusCode, await Code(gif)));
    }

    [Fact]
    public async Task Only_the_owner_goes_live_and_switches_simple_mode()
    {
        using var admin = await api.AdminAsync();
        await Ok<LaboratoryDto>(PutLab(admin, "Live Lab"));
        using var tech = await api.UserAsync("tech_live", "technician");
        // A technician is refused with owner_only even though the request itself is valid.
        var refused = await tech.PutAsJsonAsync("/api/laboratory/live", new SetLiveRequest(true));
        Assert.Equal((HttpStatusCode.Forbidden, "owner_only"), (refused.StatusCode, await Code(refused)));
        var live = await Ok<LaboratoryDto>(admin.PutAsJsonAsync("/api/laboratory/live", new SetLiveRequest(true)));
        Assert.NotNull(live.LiveSince);
        // Simple mode is laboratory-wide, so the technician's own read sees it switched on.
        Assert.True((await Ok<LaboratoryDto>(admin.PutAsJsonAsync("/api/laboratory/simple-mode", new SetSimpleModeRequest(true)))).SimpleMode);
        Assert.True((await tech.GetFromJsonAsync<LaboratoryDto>("/api/laboratory"))!.SimpleMode);
        // Simple mode is turned off again so that other tests sharing this fixture do not run with
        // it on.
        await Ok<LaboratoryDto>(admin.PutAsJsonAsync("/api/laboratory/simple-mode", new SetSimpleModeRequest(false)));
    }

    [Fact]
    public async Task Departments_are_created_renamed_and_an_unused_one_deleted()
    {
        using var admin = await api.AdminAsync();
        // The code " endo " is trimmed and upper-cased to ENDO, and a newly created department
        // starts active.
        var made = await Ok<DepartmentDto>(admin.PostAsJsonAsync("/api/departments", new CreateDepartmentRequest(" endo ", "Endo", "x", "y")));
        Assert.Equal(("ENDO", true), (made.Code, made.IsActive));
        // Sending the normalised code a second time is a 409 department_code_taken.
        var taken = await admin.PostAsJsonAsync("/api/departments", new CreateDepartmentRequest("ENDO", "Endo", "x", "y"));
        Assert.Equal((HttpStatusCode.Conflict, "department_code_taken"), (taken.StatusCode, await Code(taken)));
        // A rename sends three names and no code, so the code set at creation stays as it was.
        var renamed = await Ok<DepartmentDto>(admin.PutAsJsonAsync($"/api/departments/{made.Id}", new RenameDepartmentRequest("Endocrine", "x2", "y2")));
        Assert.Equal("Endocrine", renamed.NameEn);
        // The delete succeeds because nothing uses the new department yet. Afterwards the
        // department is gone from the list.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.DeleteAsync($"/api/departments/{made.Id}")).StatusCode);
        Assert.DoesNotContain((await admin.GetFromJsonAsync<List<DepartmentDto>>("/api/departments"))!, d => d.Id == made.Id);
    }

    [Fact]
    public async Task A_department_needing_approval_is_activated_then_deactivated()
    {
        using var admin = await api.AdminAsync();
        // DepartmentCatalog.IdFor turns the catalog code MICR into the department's Id. Activating
        // that department needs an approver's name.
        var micr = DepartmentCatalog.IdFor("MICR");
        // A blank approver is refused. The name sent next comes back trimmed as ApprovedBy.
        var refused = await admin.PostAsJsonAsync($"/api/departments/{micr}/activate", new ActivateDepartmentRequest(" "));
        Assert.Equal("specialist_approval_required", await Code(refused));
        Assert.Equal(HttpStatusCode.NoContent, (await admin.PostAsJsonAsync($"/api/departments/{micr}/activate", new ActivateDepartmentRequest(" Dr X "))).StatusCode);
        var d = (await admin.GetFromJsonAsync<List<DepartmentDto>>("/api/departments"))!.Single(x => x.Id == micr);
        Assert.Equal((true, "Dr X"), (d.IsActive, d.ApprovedBy));
        // Deactivating needs no body, and the department stays listed, only inactive.
        Assert.Equal(HttpStatusCode.NoContent, (await admin.PostAsync($"/api/departments/{micr}/deactivate", null)).StatusCode);
        Assert.False((await admin.GetFromJsonAsync<List<DepartmentDto>>("/api/departments"))!.Single(x => x.Id == micr).IsActive);
    }

    [Fact]
    public async Task Archive_deletes_the_unreferenced_hides_the_referenced_and_restores()
    {
        using var admin = await api.AdminAsync();
        // Nothing refers to this patient, so the archive deletes it outright and a later read
        // answers 404.
        var patient = await Ok<PatientDto>(admin.PostAsJsonAsync("/api/patients", Patient("Archive Only Once", phone: "0751 999 0000")));
        // The reason "ok" is refused with archive_reason_required, while "entered twice" below is
        // accepted.
        Assert.Equal("archive_reason_required", await Code(await admin.PostAsJsonAsync($"/api/archive/patient/{patient.Id}/delete", new DeleteRequest("ok"))));
        var deleted = await Ok<DeleteResultDto>(admin.PostAsJsonAsync($"/api/archive/patient/{patient.Id}/delete", new DeleteRequest("entered twice")));
        Assert.Equal(("deleted", patient.PatientNo), (deleted.Outcome, deleted.Label));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/api/patients/{patient.Id}")).StatusCode);

        // A patient with an order is referenced, so it is hidden: out of search, listed, restored.
        var kept = await Ok<PatientDto>(admin.PostAsJsonAsync("/api/patients", Patient("Archive Kept Once", phone: "0751 888 0000")));
        // Any active catalog test will do here. The order is only there to make the patient
        // referenced.
        var test = (await admin.GetFromJsonAsync<CatalogDto>("/api/catalog"))!.Tests.First(t => t.IsActive).Id;
        await Ok<OrderDto>(admin.PostAsJsonAsync("/api/orders", new CreateOrderRequest(Guid.NewGuid(), kept.Id, null, "routine", null, [test], [])));
        var hidden = await Ok<DeleteResultDto>(admin.PostAsJsonAsync($"/api/archive/patient/{kept.Id}/delete", new DeleteRequest("entered twice")));
        Assert.Equal(("hidden", kept.PatientNo), (hidden.Outcome, hidden.Label));
        // While the patient is hidden, searching by its patient number finds nothing.
        Assert.Empty((await admin.GetFromJsonAsync<List<PatientDto>>($"/api/patients?q={kept.PatientNo}"))!);
        var listed = (await admin.GetFromJsonAsync<List<ArchivedItemDto>>("/api/archive"))!.Single(a => a.Id == kept.Id);
        // The archive list gives the kind, a label of patient number, dash and name, and the
        // display name of whoever archived it.
        Assert.Equal(("patient", $"{kept.PatientNo} — Archive Kept Once", "Owner"), (listed.Kind, listed.Label, listed.ArchivedBy));
        Assert.Equal(HttpStatusCode.NoContent, (await admin.PostAsync($"/api/archive/patient/{kept.Id}/restore", null)).StatusCode);
        Assert.Single((await admin.GetFromJsonAsync<List<PatientDto>>($"/api/patients?q={kept.PatientNo}"))!);
        // Once restored, the patient is no longer hidden, so a second restore is refused with
        // archive_not_hidden.
        Assert.Equal("archive_not_hidden", await Code(await admin.PostAsync($"/api/archive/patient/{kept.Id}/restore", null)));
    }

    [Fact]
    public async Task Patient_is_registered_a_duplicate_confirmed_and_a_stale_edit_refused()
    {
        using var admin = await api.AdminAsync();
        var first = await Ok<PatientDto>(admin.PostAsJsonAsync("/api/patients", Patient("Test Patient")));
        // Patient numbers are P followed by exactly six digits, for example P000123.
        Assert.Matches("^P[0-9]{6}$", first.PatientNo);
        Assert.Equal((30, "y"), (first.AgeNow, first.AgeNowUnit));
        // A name that differs only in case and inner spacing is caught as a possible duplicate.
        // The server answers 409 with a candidate list that includes the first patient.
        var again = await admin.PostAsJsonAsync("/api/patients", Patient("test  patient"));
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);
        Assert.Contains((await again.Content.ReadFromJsonAsync<PossibleDuplicateDto>())!.Candidates, c => c.Id == first.Id);
        // Sending the same details with confirmed set saves a second record with its own patient
        // number.
        var second = await Ok<PatientDto>(admin.PostAsJsonAsync("/api/patients", Patient("Test Patient", confirmed: true)));
        Assert.NotEqual(first.PatientNo, second.PatientNo);

        // The edit uses the Version read at creation and succeeds, which changes the Version. The
        // next edit sends that same old Version and is refused, and age 31 stays stored.
        var edited = await Ok<PatientDto>(admin.PutAsJsonAsync($"/api/patients/{first.Id}", Patient("Test Patient", first.Version) with { AgeValue = 31 }));
        Assert.Equal(31, edited.AgeNow);
        var stale = await admin.PutAsJsonAsync($"/api/patients/{first.Id}", Patient("Test Patient", first.Version) with { AgeValue = 32 });
        Assert.Equal((HttpStatusCode.Conflict, "changed_by_someone_else"), (stale.StatusCode, await Code(stale)));
        Assert.Equal(31, (await admin.GetFromJsonAsync<PatientDto>($"/api/patients/{first.Id}"))!.AgeValue);
    }

    [Fact]
    public async Task Referring_doctor_is_added_found_and_edited_once()
    {
        using var admin = await api.AdminAsync();
        // The name is sent with surrounding spaces, which the server trims.
        var request = new SaveDoctorRequest(" Dr Ahmad Kareem ", "GP", "0770 111 2233", "Clinic");
        var doctor = await Ok<DoctorDto>(admin.PostAsJsonAsync("/api/doctors", request));
        Assert.Equal("Dr Ahmad Kareem", doctor.Name);
        // Adding the same doctor again with the phone digits run together is still refused as
        // doctor_exists.
        var twice = await admin.PostAsJsonAsync("/api/doctors", request with { Phone = "07701112233" });
        Assert.Equal((HttpStatusCode.Conflict, "doctor_exists"), (twice.StatusCode, await Code(twice)));
        // A lower-case part of the name finds exactly this one doctor.
        Assert.Equal(doctor.Id, (await admin.GetFromJsonAsync<List<DoctorDto>>("/api/doctors?q=ahmad"))!.Single().Id);
        // An edit must carry the current Version, and a successful edit hands back a new one.
        var edited = await Ok<DoctorDto>(admin.PutAsJsonAsync($"/api/doctors/{doctor.Id}", request with { Specialty = "Internist", Version = doctor.Version }));
        Assert.Equal("Internist", edited.Specialty);
        Assert.NotEqual(doctor.Version, edited.Version);
    }
}
