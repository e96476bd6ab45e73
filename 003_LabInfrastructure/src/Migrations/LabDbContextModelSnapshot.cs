using Lab.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace Lab.Infrastructure.Migrations
{
    partial class LabDbContextModelSnapshot : ModelSnapshot
    {
    }
}
