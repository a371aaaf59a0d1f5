/*
 * Supplies generic list, read, create, update and delete endpoints over the EF Core set for
 * TEntity, all through one injected context. Derived controllers only choose the entity type and
 * route. Every action except GetById wraps its result in DynamicGridResponse. The id-based actions
 * expect an int primary key, and Update reads the first key property by reflection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using FennoRen.AspNetCore.Tools.DynamicGrid.Common;
using FennoRen.AspNetCore.Tools.DynamicGrid.Data;

namespace FennoRen.AspNetCore.Tools.DynamicGrid.Controllers
{
    [ApiController]
    public abstract class CrudControllerBase<TEntity> : ControllerBase where TEntity : class
    {
        protected readonly AppDbContext Context;

        protected CrudControllerBase(AppDbContext context)
        {
            Context = context;
        }

        private DbSet<TEntity> Set => Context.Set<TEntity>();

        [HttpGet]
        public async Task<ActionResult> GetAll()
        {
            var list = await Set.AsNoTracking().ToListAsync();
            return Ok(new DynamicGridResponse<IEnumerable<TEntity>>(list));
        }

        /// <summary>
        /// FindAsync checks entities the context already tracks before it queries. The key must be
        /// a single key whose type matches int, or FindAsync throws.
        /// </summary>
        [HttpGet("{id:int}")]
        public virtual async Task<ActionResult<TEntity>> GetById(int id)
        {
            var item = await Set.FindAsync(id);
            return item is null ? NotFound() : Ok(item);
        }

        [HttpPost]
        public async Task<ActionResult<TEntity>> Create(TEntity entity)
        {
            Set.Add(entity);
            await Context.SaveChangesAsync();
            return Ok(new DynamicGridResponse<TEntity>(entity));
        }

        [HttpPut("{id:int}")]
        public async Task<IActionResult> Update(int id, TEntity entity)
        {
            // Compares the boxed route id with the entity's key through object.Equals. Route id 5
            // with key 5 goes on to save. Route id 5 with key 7 returns a 200 that carries an
            // error message and saves nothing.
            if (!Equals(id, GetKeyValue(entity)))
                return Ok(new DynamicGridResponse<TEntity>("شناسه ارسالی در آدرس با شناسه موجودیت مطابقت ندارد."));

            // Marks every property as modified, so the whole entity overwrites the stored row
            // without loading it first.
            Context.Entry(entity).State = EntityState.Modified;

            try
            {
                await Context.SaveChangesAsync();
            }
            catch (DbUpdateConcurrencyException)
            {
                // After a concurrency failure, a row that no longer exists becomes a 404, and any
                // other case is rethrown.
                var exists = await Set.FindAsync(id);
                if (exists is null) return NotFound();
                throw;
            }

            return Ok(new DynamicGridResponse<TEntity>(entity));
        }

        [HttpDelete("{id:int}")]
        public async Task<IActionResult> Delete(int id)
        {
            var entity = await Set.FindAsync(id);
            if (entity is null)
            {
                return NotFound();
            }

            Set.Remove(entity);
            await Context.SaveChangesAsync();
            return Ok(new DynamicGridResponse<TEntity>(entity));
        }

        private object? GetKeyValue(TEntity entity)
        {
            return Context.Model.FindEntityType(typeof(TEntity))!.FindPrimaryKey()!.Properties[0].PropertyInfo!
                .GetValue(entity);
        }
    }
}
