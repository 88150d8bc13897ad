// AquaView page: a plain canvas view of the flood mesh, network layers and terrain tiles that the
// host (AquaViewForm) drives through window.* callbacks, and that sends the host's message types
// back through chrome.webview.postMessage as JSON strings.
(function () {
  'use strict';

  const state = {
    hostContext: window.__AquaViewHostContext || 'standalone',
    startup: null,
    panel: 'none',
    sources: {},
    viewerSettings: null,
    graphSettings: null,
    graph: null,
    totalFrames: 0,
    readyRange: [0, 0],
    currentFrame: 0,
    maxDepth: 1,
    bounds: null,
    mesh: null,
    frames: new Map(),
    networkConfig: { assets: [] },
    networkRequestId: 0,
    networkLayers: [],
    terrain: { state: 'unavailable', message: '', tileUrl: '', bounds: null },
    selectedMeshIds: [],
    view: null
  };

  // ---- host messaging -------------------------------------------------------------------------
  function post(type, fields) {
    const message = Object.assign({ type: type }, fields || {});
    if (window.chrome && window.chrome.webview) {
      window.chrome.webview.postMessage(JSON.stringify(message));
    }
  }

  function reportError(message, stack, context) {
    post('reportStandaloneError', { source: 'viewer-js', message: String(message || 'Viewer error'), stack: stack || null, context: context || null });
  }

  window.addEventListener('error', function (event) {
    reportError(event.message, event.error && event.error.stack, { file: event.filename, line: event.lineno });
  });
  window.addEventListener('unhandledrejection', function (event) {
    const reason = event.reason || {};
    reportError(reason.message || String(reason), reason.stack, null);
  });

  // ---- helpers --------------------------------------------------------------------------------
  function el(tag, attrs, children) {
    const node = document.createElement(tag);
    Object.entries(attrs || {}).forEach(function ([key, value]) {
      if (key === 'onclick' || key === 'onchange' || key === 'oninput') node[key] = value;
      else if (key === 'text') node.textContent = value;
      else node.setAttribute(key, value);
    });
    (children || []).forEach(function (child) { node.appendChild(typeof child === 'string' ? document.createTextNode(child) : child); });
    return node;
  }

  function bytesOf(base64) {
    const text = atob(base64 || '');
    const bytes = new Uint8Array(text.length);
    for (let i = 0; i < text.length; i++) bytes[i] = text.charCodeAt(i);
    return bytes.buffer;
  }
  const floats = function (base64) { return new Float32Array(bytesOf(base64)); };
  const uints = function (base64) { return new Uint32Array(bytesOf(base64)); };
  function decodeText(base64) {
    try { return new TextDecoder().decode(new Uint8Array(bytesOf(base64))); } catch (e) { return ''; }
  }

  function mercator(lon, lat) {
    const x = (lon + 180) / 360;
    const s = Math.sin(Math.max(-85.05, Math.min(85.05, lat)) * Math.PI / 180);
    const y = 0.5 - Math.log((1 + s) / (1 - s)) / (4 * Math.PI);
    return [x, y];
  }

  function boundsOf(b) {
    if (!b) return null;
    const minLon = b.minLon ?? b.MinLon ?? b.west, maxLon = b.maxLon ?? b.MaxLon ?? b.east;
    const minLat = b.minLat ?? b.MinLat ?? b.south, maxLat = b.maxLat ?? b.MaxLat ?? b.north;
    if ([minLon, maxLon, minLat, maxLat].some(function (v) { return typeof v !== 'number'; })) return null;
    return { minLon: minLon, maxLon: maxLon, minLat: minLat, maxLat: maxLat };
  }

  function depthColor(depth) {
    const settings = (state.viewerSettings && state.viewerSettings.symbology) || {};
    const shallow = hex(settings.shallowColor || '#D6EAF8'), deep = hex(settings.deepColor || '#2E86C1');
    const t = Math.max(0, Math.min(1, depth / (state.maxDepth || 1)));
    return 'rgb(' + shallow.map(function (c, i) { return Math.round(c + (deep[i] - c) * t); }).join(',') + ')';
  }
  function hex(value) {
    const v = /^#?([0-9a-f]{6})$/i.exec(value || '');
    const n = parseInt(v ? v[1] : '2E86C1', 16);
    return [(n >> 16) & 255, (n >> 8) & 255, n & 255];
  }

  // ---- layout ---------------------------------------------------------------------------------
  const app = document.getElementById('app');
  const ui = {};
  function build() {
    ui.status = el('span', { id: 'status' });
    ui.title = el('strong', { text: 'AquaView' });
    ui.darkMode = el('input', { type: 'checkbox', onchange: function () { updateSettings({ darkMode: ui.darkMode.checked }); } });
    ui.showTerrain = el('input', { type: 'checkbox', onchange: function () { updateSettings({ showTerrain: ui.showTerrain.checked }); } });
    ui.displayMode = el('select', { onchange: function () { updateSymbology({ displayMode: ui.displayMode.value }); } },
      ['raster', 'polygon2d', 'polygon3d'].map(function (mode) { return el('option', { value: mode, text: mode }); }));
    ui.graphMode = el('input', { type: 'checkbox', onchange: function () { updateSettings({ graphSelectionMode: ui.graphMode.checked }); } });
    ui.toolbar = el('div', { id: 'toolbar' }, [
      ui.title,
      el('button', { text: 'Data', onclick: function () { setPanel(state.panel === 'data' ? 'none' : 'data'); } }),
      el('button', { text: 'Close project', onclick: function () { post('closeStandaloneProject'); } }),
      el('button', { text: 'Terrain', onclick: function () { post('requestTerrainGeneration'); } }),
      el('button', { text: 'Clear terrain', onclick: function () { post('clearTerrainCache'); } }),
      el('label', {}, [ui.graphMode, ' Select cells']),
      el('button', { text: '2D graph', onclick: function () { post('open2DGraph', { meshIds: state.selectedMeshIds }); } }),
      el('label', {}, ['Mode ', ui.displayMode]),
      el('label', {}, [ui.showTerrain, ' Terrain']),
      el('label', {}, [ui.darkMode, ' Dark']),
      el('span', { class: 'grow' }),
      ui.status
    ]);
    ui.canvas = el('canvas', { id: 'map' });
    ui.canvas.onclick = selectCellAt;
    ui.slider = el('input', { type: 'range', min: '0', max: '0', value: '0', oninput: function () { requestFrame(Number(ui.slider.value)); } });
    ui.frameLabel = el('span', { text: 'No flood data' });
    ui.timeline = el('div', { id: 'timeline' }, [ui.slider, ui.frameLabel]);
    ui.dataPanel = el('div', { id: 'dataPanel', class: 'panel hidden' });
    ui.graphPanel = el('div', { id: 'graphPanel', class: 'panel hidden' });
    ui.loading = el('div', { id: 'loading', class: 'hidden' });
    ui.startup = el('div', { id: 'startup', class: 'hidden' });
    [ui.toolbar, ui.canvas, ui.timeline, ui.dataPanel, ui.graphPanel, ui.loading, ui.startup].forEach(function (node) { app.appendChild(node); });
    window.addEventListener('resize', draw);
  }

  // ---- startup screen -------------------------------------------------------------------------
  function renderStartup() {
    const startup = state.startup;
    ui.startup.classList.toggle('hidden', !(startup && startup.visible));
    if (!startup || !startup.visible) return;
    const draft = startup.startupManualDraft || {};
    const draftRow = function (label, part, type) {
      const item = draft[part] || {};
      return el('div', { class: 'source' }, [
        el('button', { text: 'Choose ' + label, onclick: function () { post(type); } }),
        el('div', { class: 'path', text: item.path || 'Not selected' }),
        summaryNode(item.summary)
      ]);
    };
    const card = el('div', { class: 'card' }, [
      el('h2', { text: 'AquaView' }),
      el('button', { text: 'Open project folder', onclick: function () { post('openStartupProjectFolder'); } }),
      el('button', { text: 'Manual session', onclick: function () { post('enterStartupManualMode'); } }),
      el('h3', { text: 'Recent' }),
      recentList(startup.recentItems || [], 'openStartupRecent', 'removeStartupRecent'),
      el('h3', { text: 'Manual session' }),
      draftRow('flood data', 'flood', 'selectStartupFloodData'),
      draftRow('network data', 'network', 'selectStartupNetworkData'),
      draftRow('terrain folder', 'terrain', 'selectStartupTerrainData'),
      (function () {
        const start = el('button', { text: 'Start session', onclick: function () { post('startStartupManualSession'); } });
        start.disabled = !draft.canStart;
        return start;
      })()
    ]);
    ui.startup.replaceChildren(card);
  }

  function recentList(items, openType, removeType) {
    if (!items.length) return el('div', { class: 'path', text: 'No recent projects.' });
    return el('div', {}, items.map(function (item) {
      return el('div', { class: 'recent' }, [
        el('span', { class: 'label', text: item.label || item.path, title: item.path || '', onclick: function () { post(openType, { id: item.id }); } }),
        el('button', { text: 'Remove', onclick: function () { post(removeType, { id: item.id }); } })
      ]);
    }));
  }

  function summaryNode(summary) {
    const entries = (summary && summary.entries) || [];
    return el('div', { class: 'entries' }, entries.map(function (entry) { return el('div', { text: entry.label + ': ' + entry.value }); }));
  }

  // ---- data panel -----------------------------------------------------------------------------
  function setPanel(panel) {
    state.panel = panel || 'none';
    renderDataPanel();
  }

  function renderDataPanel() {
    ui.dataPanel.classList.toggle('hidden', state.panel !== 'data');
    if (state.panel !== 'data') return;
    const sourceRow = function (type, label, selectType) {
      const source = state.sources[type] || {};
      return el('div', { class: 'source' }, [
        el('strong', { text: label }),
        selectType ? el('button', { text: 'Choose…', onclick: function () { post(selectType); } }) : el('span'),
        el('div', { class: 'path', text: source.path || 'None' }),
        summaryNode(source.summary)
      ]);
    };
    ui.dataPanel.replaceChildren(
      el('h3', { text: 'Data' }),
      sourceRow('project', 'Project', 'selectStandaloneData'),
      sourceRow('scenario', 'Scenario', null),
      sourceRow('flood', 'Flood data', 'selectStandaloneFloodData'),
      sourceRow('network', 'Network', 'selectStandaloneNetworkData'),
      sourceRow('terrain', 'Terrain', 'selectStandaloneTerrainData'),
      el('div', { class: 'path', text: 'Terrain: ' + state.terrain.state + (state.terrain.message ? ' – ' + state.terrain.message : '') }),
      el('h3', { text: 'Recent' }),
      recentList((state.startup && state.startup.recentItems) || [], 'openStandaloneRecent', 'removeStandaloneRecent'));
  }

  // ---- viewer settings ------------------------------------------------------------------------
  function applySettings() {
    const settings = state.viewerSettings || {};
    document.body.classList.toggle('dark', !!settings.darkMode);
    ui.darkMode.checked = !!settings.darkMode;
    ui.showTerrain.checked = !!settings.showTerrain;
    ui.graphMode.checked = !!settings.graphSelectionMode;
    ui.displayMode.value = (settings.symbology && settings.symbology.displayMode) || 'raster';
    draw();
  }
  function updateSettings(changes) {
    state.viewerSettings = Object.assign({}, state.viewerSettings || {}, changes);
    applySettings();
    post('saveViewerSettings', { settings: state.viewerSettings });
  }
  function updateSymbology(changes) {
    const settings = state.viewerSettings || {};
    updateSettings({ symbology: Object.assign({}, settings.symbology || {}, changes) });
  }

  // ---- frames ---------------------------------------------------------------------------------
  function requestFrame(index) {
    state.currentFrame = index;
    if (state.frames.has(index)) draw();
    post('requestFrame', { frameIndex: index });
  }

  function setStaticMesh(polygonCoords, ringOffsets, centroidCoords, meshCount, geometryId) {
    state.mesh = { polygons: floats(polygonCoords), rings: uints(ringOffsets), centroids: floats(centroidCoords), count: meshCount, geometryId: geometryId || null };
  }

  function storeFrame(index, timestamp, depths, maxDepths) {
    state.frames.set(index, { depths: floats(depths), maxDepths: floats(maxDepths), label: decodeText(timestamp) });
    if (index === state.currentFrame) draw();
  }

  // ---- map drawing ----------------------------------------------------------------------------
  function fitView() {
    const b = state.bounds;
    if (!b) return null;
    const rect = ui.canvas.getBoundingClientRect();
    const width = Math.max(1, rect.width), height = Math.max(1, rect.height);
    const a = mercator(b.minLon, b.maxLat), c = mercator(b.maxLon, b.minLat);
    const scale = 0.9 * Math.min(width / Math.max(1e-12, c[0] - a[0]), height / Math.max(1e-12, c[1] - a[1]));
    const ox = (width - (c[0] - a[0]) * scale) / 2 - a[0] * scale, oy = (height - (c[1] - a[1]) * scale) / 2 - a[1] * scale;
    return { width: width, height: height, scale: scale, project: function (lon, lat) { const p = mercator(lon, lat); return [p[0] * scale + ox, p[1] * scale + oy]; } };
  }

  function draw() {
    const rect = ui.canvas.getBoundingClientRect();
    ui.canvas.width = Math.max(1, Math.round(rect.width));
    ui.canvas.height = Math.max(1, Math.round(rect.height));
    const ctx = ui.canvas.getContext('2d');
    ctx.clearRect(0, 0, ui.canvas.width, ui.canvas.height);
    const view = state.view = fitView();
    if (!view) return;
    drawTerrain(ctx, view);
    drawMesh(ctx, view);
    drawNetwork(ctx, view);
    const frame = state.frames.get(state.currentFrame);
    ui.frameLabel.textContent = state.totalFrames
      ? 'Frame ' + (state.currentFrame + 1) + ' / ' + state.totalFrames + (frame && frame.label ? ' – ' + frame.label : '')
      : 'No flood data';
  }

  function drawMesh(ctx, view) {
    const mesh = state.mesh, frame = state.frames.get(state.currentFrame);
    if (!mesh || !frame) return;
    const settings = (state.viewerSettings && state.viewerSettings.symbology) || {};
    ctx.globalAlpha = settings.opacity ?? 1;
    for (let cell = 0; cell < mesh.count; cell++) {
      const depth = frame.depths[cell] || 0;
      const selected = state.selectedMeshIds.indexOf(cell) >= 0;
      if (depth <= 0 && !selected) continue;
      const start = mesh.rings[cell], end = cell + 1 < mesh.count ? mesh.rings[cell + 1] : mesh.polygons.length;
      ctx.beginPath();
      for (let i = start; i + 1 < end; i += 2) {
        const p = view.project(mesh.polygons[i], mesh.polygons[i + 1]);
        if (i === start) ctx.moveTo(p[0], p[1]); else ctx.lineTo(p[0], p[1]);
      }
      ctx.closePath();
      if (depth > 0) { ctx.fillStyle = depthColor(depth); ctx.fill(); }
      if (selected) { ctx.strokeStyle = '#e4572e'; ctx.lineWidth = 2; ctx.stroke(); }
    }
    ctx.globalAlpha = 1;
  }

  function drawNetwork(ctx, view) {
    ctx.strokeStyle = '#3b4a5a';
    ctx.fillStyle = '#3b4a5a';
    ctx.lineWidth = 1.5;
    const drawLine = function (coords) {
      ctx.beginPath();
      coords.forEach(function (c, i) { const p = view.project(c[0], c[1]); if (i === 0) ctx.moveTo(p[0], p[1]); else ctx.lineTo(p[0], p[1]); });
      ctx.stroke();
    };
    const drawPoint = function (c) { const p = view.project(c[0], c[1]); ctx.fillRect(p[0] - 2, p[1] - 2, 4, 4); };
    const drawGeometry = function (g) {
      if (!g) return;
      if (g.type === 'Point') drawPoint(g.coordinates);
      else if (g.type === 'MultiPoint') g.coordinates.forEach(drawPoint);
      else if (g.type === 'LineString') drawLine(g.coordinates);
      else if (g.type === 'MultiLineString' || g.type === 'Polygon') g.coordinates.forEach(drawLine);
      else if (g.type === 'MultiPolygon') g.coordinates.forEach(function (poly) { poly.forEach(drawLine); });
      else if (g.type === 'GeometryCollection') g.geometries.forEach(drawGeometry);
    };
    state.networkLayers.forEach(function (layer) {
      const geo = layer.geoJson || {};
      const features = geo.type === 'FeatureCollection' ? geo.features : geo.type === 'Feature' ? [geo] : [{ geometry: geo }];
      (features || []).forEach(function (feature) { drawGeometry(feature && feature.geometry); });
    });
  }

  const tileImages = new Map();
  function drawTerrain(ctx, view) {
    const terrain = state.terrain, settings = state.viewerSettings || {};
    if (terrain.state !== 'ready' || !terrain.tileUrl || !settings.showTerrain || !state.bounds) return;
    const b = boundsOf(terrain.bounds) || state.bounds;
    const zoom = Math.max(0, Math.min(18, Math.round(Math.log2(view.scale / 256))));
    const n = Math.pow(2, zoom);
    const a = mercator(b.minLon, b.maxLat), c = mercator(b.maxLon, b.minLat);
    ctx.globalAlpha = 0.5;
    for (let x = Math.floor(a[0] * n); x <= Math.floor(c[0] * n); x++) {
      for (let y = Math.floor(a[1] * n); y <= Math.floor(c[1] * n); y++) {
        const url = terrain.tileUrl + zoom + '/' + x + '/' + y + '.png';
        let image = tileImages.get(url);
        if (!image) {
          image = new Image();
          image.crossOrigin = 'anonymous';
          image.onload = draw;
          image.src = url;
          tileImages.set(url, image);
        }
        if (image.complete && image.naturalWidth) {
          const size = view.scale / n;
          const p = view.project(x / n * 360 - 180, 0);
          const top = view.project(0, Math.atan(Math.sinh(Math.PI * (1 - 2 * y / n))) * 180 / Math.PI);
          ctx.drawImage(image, p[0], top[1], size, size);
        }
      }
    }
    ctx.globalAlpha = 1;
  }

  function selectCellAt(event) {
    const mesh = state.mesh, view = state.view;
    if (!mesh || !view || !(state.viewerSettings && state.viewerSettings.graphSelectionMode)) return;
    const rect = ui.canvas.getBoundingClientRect();
    const x = event.clientX - rect.left, y = event.clientY - rect.top;
    let best = -1, bestDistance = Infinity;
    for (let cell = 0; cell * 2 + 1 < mesh.centroids.length; cell++) {
      const p = view.project(mesh.centroids[cell * 2], mesh.centroids[cell * 2 + 1]);
      const d = (p[0] - x) * (p[0] - x) + (p[1] - y) * (p[1] - y);
      if (d < bestDistance) { bestDistance = d; best = cell; }
    }
    if (best < 0) return;
    const at = state.selectedMeshIds.indexOf(best);
    if (at >= 0) state.selectedMeshIds.splice(at, 1); else state.selectedMeshIds.push(best);
    draw();
  }

  // ---- 2D graph -------------------------------------------------------------------------------
  const graphSeries = { Depth: 'depths', Velocity: 'velocities', Outflow: 'outflows', Infiltration: 'infiltrations', Rainfall: 'rainfalls', Evaporation: 'evaporations', MaxDepth: 'maxDepths' };
  function graphValues(series, settings) {
    const key = graphSeries[settings.parameter] || 'depths';
    let values = series[key] || [];
    if (settings.parameter === 'Head') values = (series.depths || []).map(function (d) { return d + (series.elevation || 0); });
    return settings.absoluteValue ? values.map(Math.abs) : values;
  }

  function renderGraph() {
    const graph = state.graph;
    ui.graphPanel.classList.toggle('hidden', !graph);
    if (!graph) return;
    const settings = Object.assign({ parameter: 'Depth', timeLabelMode: 'elapsed' }, state.graphSettings || {});
    const parameter = el('select', { onchange: function () { saveGraphSettings({ parameter: parameter.value }); } },
      ['Depth', 'Velocity', 'Head', 'Outflow', 'Infiltration', 'Rainfall', 'Evaporation', 'MaxDepth'].map(function (name) { return el('option', { value: name, text: name }); }));
    parameter.value = settings.parameter;
    const absolute = el('input', { type: 'checkbox', onchange: function () { saveGraphSettings({ absoluteValue: absolute.checked }); } });
    absolute.checked = !!settings.absoluteValue;
    const canvas = el('canvas', { id: 'graphCanvas', width: '540', height: '260' });
    ui.graphPanel.replaceChildren(
      el('h3', { text: '2D graph – ' + graph.meshIds.length + ' cell(s)' + (graph.wasLimited ? ' (limited to ' + graph.meshLimit + ')' : '') }),
      el('div', {}, [el('label', {}, ['Parameter ', parameter]), el('label', {}, [absolute, ' Absolute']),
        el('button', { text: 'Export CSV', onclick: function () { post('exportStandaloneGraphCsv', { csvContent: graphCsv(graph, settings) }); } }),
        el('button', { text: 'Export PNG', onclick: function () { post('exportStandaloneGraphPng', { pngDataUrl: canvas.toDataURL('image/png') }); } }),
        el('button', { text: 'Close', onclick: function () { state.graph = null; renderGraph(); } })]),
      canvas);
    const ctx = canvas.getContext('2d');
    ctx.fillStyle = '#fff'; ctx.fillRect(0, 0, canvas.width, canvas.height);
    const all = graph.series.map(function (s) { return graphValues(s, settings); });
    const flat = [].concat.apply([], all);
    const yMin = settings.yMin ?? Math.min(0, Math.min.apply(null, flat.concat([0])));
    const yMax = settings.yMax ?? Math.max.apply(null, flat.concat([yMin + 1e-6]));
    const count = graph.timeline.labels.length;
    const colors = ['#1d6fb8', '#e4572e', '#29a35a', '#8e44ad', '#f39c12', '#16a085'];
    all.forEach(function (values, s) {
      ctx.strokeStyle = colors[s % colors.length];
      ctx.beginPath();
      values.forEach(function (v, i) {
        const x = 40 + (canvas.width - 50) * (count > 1 ? i / (count - 1) : 0);
        const y = canvas.height - 20 - (canvas.height - 30) * ((v - yMin) / ((yMax - yMin) || 1));
        if (i === 0) ctx.moveTo(x, y); else ctx.lineTo(x, y);
      });
      ctx.stroke();
    });
    ctx.fillStyle = '#1d2733';
    ctx.fillText(yMax.toFixed(graph.units.outputPrecision), 2, 14);
    ctx.fillText(yMin.toFixed(graph.units.outputPrecision), 2, canvas.height - 20);
  }

  function graphCsv(graph, settings) {
    const labels = settings.timeLabelMode === 'clock' ? graph.timeline.clockLabels
      : settings.timeLabelMode === 'datetime' ? graph.timeline.dateTimeLabels : graph.timeline.elapsedHours;
    const header = ['Time'].concat(graph.series.map(function (s) { return 'Cell ' + s.meshId + ' ' + settings.parameter; }));
    const rows = labels.map(function (label, i) {
      return [String(label)].concat(graph.series.map(function (s) { return String(graphValues(s, settings)[i]); }));
    });
    return [header].concat(rows).map(function (row) { return row.map(function (v) { return /[",\n]/.test(v) ? '"' + v.replace(/"/g, '""') + '"' : v; }).join(','); }).join('\n') + '\n';
  }

  function saveGraphSettings(changes) {
    state.graphSettings = Object.assign({}, state.graphSettings || {}, changes);
    post('saveStandaloneGraphSettings', { settings: state.graphSettings });
    renderGraph();
  }

  // ---- callbacks the host calls ---------------------------------------------------------------
  Object.assign(window, {
    setHostContext: function (context) { state.hostContext = context; },
    setTerrainCapability: function (capability) { state.terrainCapability = capability; },
    setFloodFrameArtifactCapability: function (capability) { state.artifactCapability = capability; },
    setFloodRenderArtifacts: function (payload) {
      const geometry = payload.staticGeometry || {};
      setStaticMesh(geometry.polygonCoords, geometry.ringOffsets, geometry.centroidCoords, payload.meshCount, payload.geometryId);
      draw();
    },
    loadFloodFrameArtifact: function (payload) {
      if (state.mesh && state.mesh.geometryId && payload.geometryId !== state.mesh.geometryId) return;
      storeFrame(payload.frameIndex, payload.timestamp, payload.arrays.depths, payload.arrays.maxDepths);
    },
    loadFloodFrame: function (payload) {
      if (!state.mesh || !state.mesh.geometryId) setStaticMesh(payload.polygonCoords, payload.ringOffsets, payload.centroidCoords, payload.meshCount, null);
      storeFrame(payload.frameIndex, payload.timestamp, payload.depths, payload.maxDepths);
    },
    evictFrameCache: function (indices) { (indices || []).forEach(function (index) { state.frames.delete(index); }); },
    setUsingRealData: function (usingRealData, totalFrames, bounds, maxDepth, worstFrame) {
      state.totalFrames = usingRealData ? totalFrames : 0;
      state.bounds = boundsOf(bounds) || state.bounds;
      state.maxDepth = maxDepth || 1;
      ui.slider.max = String(Math.max(0, state.totalFrames - 1));
      const worst = worstFrame && (worstFrame.FoundWetFrame ?? worstFrame.foundWetFrame) ? (worstFrame.FrameIndex ?? worstFrame.frameIndex) : 0;
      ui.slider.value = String(worst);
      requestFrame(worst);
    },
    setDepthScaleMax: function (maxDepth) { state.maxDepth = maxDepth || 1; draw(); },
    setReadyRange: function (first, last) { state.readyRange = [first, last]; },
    focusBounds: function (bounds) { state.bounds = boundsOf(bounds) || state.bounds; draw(); },
    setNetworkOverlayConfig: function (json) {
      state.networkConfig = typeof json === 'string' ? JSON.parse(json) : (json || { assets: [] });
      state.networkLayers = [];
      const enabled = (state.networkConfig.assets || []).filter(function (asset) { return asset.enabled !== false; }).map(function (asset) { return asset.id; });
      if (enabled.length) post('requestNetworkAssets', { requestId: ++state.networkRequestId, enabledAssetIds: enabled });
      draw();
    },
    loadNetworkAssets: function (requestId, payload) {
      if (requestId !== state.networkRequestId) return;
      state.networkLayers = (payload.assets || []).map(function (asset) {
        return { id: asset.id, label: asset.label, geometryKind: asset.geometryKind, geoJson: typeof asset.geoJson === 'string' ? JSON.parse(asset.geoJson) : asset.geoJson };
      });
      draw();
    },
    setTerrainStatus: function (terrainState, message, tileUrl, bounds) {
      state.terrain = { state: terrainState, message: message, tileUrl: tileUrl, bounds: bounds };
      ui.status.textContent = 'Terrain: ' + terrainState + (message ? ' – ' + message : '');
      renderDataPanel();
      draw();
    },
    setStandaloneGraphSettings: function (settings) { state.graphSettings = settings; renderGraph(); },
    openStandalone2DGraph: function (payload) { state.graph = payload; renderGraph(); },
    setViewerSettings: function (settings) { state.viewerSettings = settings; applySettings(); },
    setStartupState: function (startup) { state.startup = startup; renderStartup(); renderDataPanel(); },
    setStandalonePanelState: function (panel) { setPanel(panel); },
    setStandaloneSourceInfo: function (type, path, summary) {
      state.sources[type] = { path: path, summary: summary };
      if (type === 'scenario' || type === 'flood') ui.title.textContent = 'AquaView' + (path && type === 'scenario' ? ' – ' + path : '');
      renderDataPanel();
    },
    setViewerLoadingState: function (loadingState, message) {
      ui.loading.textContent = message || '';
      ui.loading.classList.toggle('hidden', loadingState === 'idle' || !message);
    },
    resetStandaloneSession: function () {
      window.__pendingResetStandaloneSession = false;
      state.mesh = null; state.frames.clear(); state.totalFrames = 0; state.bounds = null;
      state.networkLayers = []; state.graph = null; state.selectedMeshIds = []; state.sources = {};
      ui.slider.max = '0'; ui.slider.value = '0';
      renderGraph(); renderDataPanel(); draw();
    }
  });

  build();
  // State the host sent before this script ran.
  if (window.__pendingViewerSettings) window.setViewerSettings(window.__pendingViewerSettings);
  if (window.__pendingNetworkOverlayConfig) window.setNetworkOverlayConfig(window.__pendingNetworkOverlayConfig);
  if (window.__pendingStandalonePanelState) window.setStandalonePanelState(window.__pendingStandalonePanelState);
  if (window.__pendingStartupState) window.setStartupState(window.__pendingStartupState);
  if (window.__pendingResetStandaloneSession) window.resetStandaloneSession();
  post('requestStandaloneGraphSettings');
  draw();
})();
