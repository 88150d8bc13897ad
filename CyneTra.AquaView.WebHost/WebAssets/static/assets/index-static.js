// AquaView static package runtime: the exported Flood Viewer (window.__AquaViewStaticFloodViewer
// with its classic-script chunks under ./data/) and exported dashboards (window.__AquaViewStaticData,
// Map Display data arriving through window.__AquaViewMapDisplayChunk). Runs from file:// without a
// host, so chunks are loaded by adding script tags.
(function () {
  'use strict';

  const app = document.getElementById('app') || document.body;

  function el(tag, text, className) {
    const node = document.createElement(tag);
    if (text !== undefined) node.textContent = text;
    if (className) node.className = className;
    return node;
  }

  function loadScript(path) {
    return new Promise(function (resolve, reject) {
      const script = document.createElement('script');
      script.src = path;
      script.onload = resolve;
      script.onerror = function () { reject(new Error('Could not load ' + path)); };
      document.head.appendChild(script);
    });
  }

  function floats(base64) {
    const text = atob(base64 || '');
    const bytes = new Uint8Array(text.length);
    for (let i = 0; i < text.length; i++) bytes[i] = text.charCodeAt(i);
    return new Float32Array(bytes.buffer);
  }

  function mercator(lon, lat) {
    const s = Math.sin(Math.max(-85.05, Math.min(85.05, lat)) * Math.PI / 180);
    return [(lon + 180) / 360, 0.5 - Math.log((1 + s) / (1 - s)) / (4 * Math.PI)];
  }

  function projector(bounds, width, height) {
    const a = mercator(bounds.minLon, bounds.maxLat), c = mercator(bounds.maxLon, bounds.minLat);
    const scale = 0.9 * Math.min(width / Math.max(1e-12, c[0] - a[0]), height / Math.max(1e-12, c[1] - a[1]));
    const ox = (width - (c[0] - a[0]) * scale) / 2 - a[0] * scale, oy = (height - (c[1] - a[1]) * scale) / 2 - a[1] * scale;
    return function (lon, lat) { const p = mercator(lon, lat); return [p[0] * scale + ox, p[1] * scale + oy]; };
  }

  // ---- Flood Viewer export --------------------------------------------------------------------
  function startFloodViewer(bootstrap) {
    const chunks = window.__AquaViewStaticFloodChunks;
    const header = el('div', null, 'static-header');
    header.appendChild(el('strong', (bootstrap.model.name || 'AquaView') + ' – ' + (bootstrap.model.scenarioName || '')));
    const label = el('span', '', 'static-label');
    const slider = el('input');
    slider.type = 'range';
    slider.min = '0';
    slider.max = String(bootstrap.totalFrames - 1);
    slider.value = '0';
    header.appendChild(slider);
    header.appendChild(label);
    const canvas = el('canvas', undefined, 'static-map');
    app.replaceChildren(header, canvas);

    const framePath = function (index) { return bootstrap.chunks.framePattern.replace('{index6}', String(index).padStart(6, '0')); };
    let mesh = null;
    const show = function (index) {
      const frameReady = chunks.frames[index] ? Promise.resolve() : loadScript(framePath(index));
      return frameReady.then(function () { draw(index); });
    };
    const draw = function (index) {
      const frame = chunks.frames[index];
      label.textContent = bootstrap.timeline.labels[index] || '';
      const rect = canvas.getBoundingClientRect();
      canvas.width = Math.max(1, Math.round(rect.width));
      canvas.height = Math.max(1, Math.round(rect.height));
      const ctx = canvas.getContext('2d');
      const project = projector(bootstrap.bounds, canvas.width, canvas.height);
      const depths = floats(frame.depths), maxDepth = bootstrap.globalMaxDepth || 1;
      for (let cell = 0; cell < mesh.count; cell++) {
        if (!(depths[cell] > 0)) continue;
        const start = mesh.rings[cell], end = cell + 1 < mesh.count ? mesh.rings[cell + 1] : mesh.polygons.length;
        ctx.beginPath();
        for (let i = start; i + 1 < end; i += 2) {
          const p = project(mesh.polygons[i], mesh.polygons[i + 1]);
          if (i === start) ctx.moveTo(p[0], p[1]); else ctx.lineTo(p[0], p[1]);
        }
        const t = Math.min(1, depths[cell] / maxDepth);
        ctx.fillStyle = 'rgb(' + Math.round(214 - 168 * t) + ',' + Math.round(234 - 100 * t) + ',' + Math.round(248 - 55 * t) + ')';
        ctx.fill();
      }
      ctx.strokeStyle = '#3b4a5a';
      Object.keys(chunks.network).forEach(function (key) {
        const layer = chunks.network[key];
        ctx.strokeStyle = (layer.style && layer.style.fillColor) || '#3b4a5a';
        (layer.geoJson.features || []).forEach(function (feature) {
          const g = feature.geometry;
          const lines = g.type === 'LineString' ? [g.coordinates] : g.type === 'MultiLineString' || g.type === 'Polygon' ? g.coordinates
            : g.type === 'MultiPolygon' ? [].concat.apply([], g.coordinates) : g.type === 'Point' ? [[g.coordinates]] : g.type === 'MultiPoint' ? [g.coordinates] : [];
          lines.forEach(function (line) {
            ctx.beginPath();
            line.forEach(function (c, i) { const p = project(c[0], c[1]); if (i === 0) ctx.moveTo(p[0], p[1]); else ctx.lineTo(p[0], p[1]); });
            if (line.length === 1) { const p = project(line[0][0], line[0][1]); ctx.fillRect(p[0] - 2, p[1] - 2, 4, 4); } else ctx.stroke();
          });
        });
      });
    };

    const network = (bootstrap.chunks.network || []).map(function (entry) { return loadScript(entry.path); });
    return Promise.all([loadScript(bootstrap.chunks.mesh)].concat(network)).then(function () {
      const m = chunks.mesh;
      const offsetsText = atob(m.ringOffsets), offsetBytes = new Uint8Array(offsetsText.length);
      for (let i = 0; i < offsetsText.length; i++) offsetBytes[i] = offsetsText.charCodeAt(i);
      mesh = { polygons: floats(m.polygonCoords), rings: new Uint32Array(offsetBytes.buffer), count: m.meshCount };
      slider.oninput = function () { show(Number(slider.value)); };
      window.addEventListener('resize', function () { show(Number(slider.value)); });
      return show(0);
    });
  }

  // ---- dashboard export -----------------------------------------------------------------------
  const mapDisplayChunks = new Map();
  window.__AquaViewMapDisplayChunk = function (key, base64) {
    const resolve = mapDisplayChunks.get(key);
    if (resolve) resolve(base64);
  };

  function readMapDisplayChunk(reference) {
    return new Promise(function (resolve) {
      mapDisplayChunks.set(reference.key, resolve);
      loadScript('./' + reference.asset);
    }).then(function (base64) {
      const text = atob(base64), bytes = new Uint8Array(text.length);
      for (let i = 0; i < text.length; i++) bytes[i] = text.charCodeAt(i);
      const stream = new Blob([bytes]).stream().pipeThrough(new DecompressionStream('gzip'));
      return new Response(stream).json();
    });
  }

  function startDashboard(data) {
    const dashboard = data.dashboard || {};
    const header = el('div', null, 'static-header');
    header.appendChild(el('strong', dashboard.dashboardTitle || dashboard.dashboardId || 'Dashboard'));
    header.appendChild(el('span', ' exported ' + (dashboard.exportedAtUtc || ''), 'static-label'));
    const body = el('div', null, 'static-body');
    app.replaceChildren(header, body);
    const mapDisplay = dashboard.mapDisplay;
    if (!mapDisplay) {
      body.appendChild(el('pre', JSON.stringify(dashboard.data, null, 2)));
      return Promise.resolve();
    }

    const metadata = mapDisplay.metadata || {};
    body.appendChild(el('h3', (metadata.scenarioName || metadata.scenarioId || '') + ' – ' + (metadata.domain || '')));
    body.appendChild(el('div', (metadata.timesteps || []).length + ' timesteps, ' + Object.keys(mapDisplay.lazyData.frames || {}).length + ' exported frames'));
    return readMapDisplayChunk(mapDisplay.lazyData.catalog).then(function (catalog) {
      const table = el('table');
      const head = el('tr');
      ['Asset', 'Id', 'Object type'].forEach(function (name) { head.appendChild(el('th', name)); });
      table.appendChild(head);
      catalog.slice(0, 500).forEach(function (row) {
        const tr = el('tr');
        [row[0], row[1], row[2]].forEach(function (value) { tr.appendChild(el('td', String(value))); });
        table.appendChild(tr);
      });
      body.appendChild(el('div', catalog.length + ' assets'));
      body.appendChild(table);
    });
  }

  function fail(error) {
    app.replaceChildren(el('div', 'This package could not be shown: ' + (error && error.message || error), 'static-error'));
  }

  try {
    const started = window.__AquaViewStaticFloodViewer
      ? startFloodViewer(window.__AquaViewStaticFloodViewer)
      : window.__AquaViewStaticData ? startDashboard(window.__AquaViewStaticData) : Promise.reject(new Error('No exported data.'));
    started.catch(fail);
  } catch (error) {
    fail(error);
  }
})();
