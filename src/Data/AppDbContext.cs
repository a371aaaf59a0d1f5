using Microsoft.EntityFrameworkCore;
using FennoRen.AspNetCore.Tools.DynamicGrid.Models;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Data;

/// <summary>
/// Grid, form, filter and print settings. The model is the schema: keys and relations only, with
/// no provider-specific column types, so a host can create it on any relational provider.
/// </summary>
public class AppDbContext(DbContextOptions<AppDbContext> options) : DbContext(options)
{
    public DbSet<GenForm> GenForms => Set<GenForm>();
    public DbSet<GenFormGrid> GenFormGrids => Set<GenFormGrid>();
    public DbSet<GenFormGridField> GenFormGridFields => Set<GenFormGridField>();
    public DbSet<GenFormPrint> GenFormPrints => Set<GenFormPrint>();
    public DbSet<GenFormFilter> GenFormFilters => Set<GenFormFilter>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<GenSystem>().HasKey(e => e.PkfSystem);
        modelBuilder.Entity<GenTypeForm>().HasKey(e => e.PkfTypeForm);
        modelBuilder.Entity<PayTblBaseInfo>().HasKey(e => e.Pkid);
        modelBuilder.Entity<GenFormFilter>().HasKey(e => e.Id);
        modelBuilder.Entity<GenFormGridField>().HasKey(e => e.PkfFormGridField);

        modelBuilder.Entity<GenForm>(e =>
        {
            e.HasKey(f => f.PkfForm);
            e.HasOne(f => f.FkfSystemNavigation).WithMany(s => s.GenForms).HasForeignKey(f => f.FkfSystem);
        });
        modelBuilder.Entity<GenFormGrid>(e =>
        {
            e.HasKey(g => g.PkfFormGrid);
            e.HasOne(g => g.FkfFormNavigation).WithMany(f => f.GenFormGrids).HasForeignKey(g => g.FkfForm);
        });
        modelBuilder.Entity<GenFormPrint>(e =>
        {
            e.HasKey(p => p.PkfFormPrint);
            e.HasOne(p => p.FkfFormNavigation).WithMany(f => f.GenFormPrints).HasForeignKey(p => p.FkfForm);
        });
        modelBuilder.Entity<GenFormPrintDetail>(e =>
        {
            e.HasKey(d => d.PkfFormPrintDetail);
            e.HasOne(d => d.FkfFormPrintNavigation).WithMany(p => p.GenFormPrintDetails)
                .HasForeignKey(d => d.FkfFormPrint);
        });
    }
}
