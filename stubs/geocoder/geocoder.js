// Stand-in for Google's reverse geocoding, which cannot be had here: a small server on 127.0.0.1
// that answers GET /maps/api/geocode/json?latlng=LAT,LNG in Google's JSON shape with the nearest
// place of places.json, or ZERO_RESULTS when every place is further than its radius.
// Setting: DORRIDEX_GEOCODER_PORT (8787).
const http = require('http');
const places = require('./places.json');

const port = Number(process.env.DORRIDEX_GEOCODER_PORT || 8787);

function distanceKm(lat1, lng1, lat2, lng2) {
  const rad = Math.PI / 180;
  const a = Math.sin(((lat2 - lat1) * rad) / 2) ** 2 +
    Math.cos(lat1 * rad) * Math.cos(lat2 * rad) * Math.sin(((lng2 - lng1) * rad) / 2) ** 2;
  return 6371 * 2 * Math.atan2(Math.sqrt(a), Math.sqrt(1 - a));
}

function component(name, type) {
  return { long_name: name, short_name: name, types: [type, 'political'] };
}

http.createServer((request, response) => {
  const url = new URL(request.url, `http://127.0.0.1:${port}`);
  const latlng = (url.searchParams.get('latlng') || '').split(',').map(Number);
  let body;
  if (url.pathname !== '/maps/api/geocode/json' || latlng.length !== 2 || latlng.some(Number.isNaN)) {
    body = { results: [], status: 'INVALID_REQUEST' };
  } else {
    const [lat, lng] = latlng;
    const nearest = places
      .map((place) => ({ place, distance: distanceKm(lat, lng, place.lat, place.lng) }))
      .filter((p) => p.distance <= p.place.radiusKm)
      .sort((a, b) => a.distance - b.distance)[0];
    body = nearest
      ? {
          status: 'OK',
          results: [{
            address_components: [
              component(nearest.place.city, 'locality'),
              component(nearest.place.area2, 'administrative_area_level_2'),
              component(nearest.place.area1, 'administrative_area_level_1'),
              component(nearest.place.country, 'country'),
            ],
            formatted_address: `${nearest.place.city}, ${nearest.place.country}`,
            geometry: { location: { lat, lng }, location_type: 'APPROXIMATE' },
          }],
        }
      : { results: [], status: 'ZERO_RESULTS' };
  }
  response.writeHead(200, { 'Content-Type': 'application/json' });
  response.end(JSON.stringify(body));
}).listen(port, '127.0.0.1', () => console.log(`[geocoder] ready on http://127.0.0.1:${port}`));
